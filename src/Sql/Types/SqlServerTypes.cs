/*
 * Holds one shared descriptor instance per built-in type and resolves type names to them. The
 * static constructor creates every instance and then lists them in TypesCache. Of searches that
 * list by name, ignoring case, and falls back to a new UDT for any unmatched name, so it never
 * returns null.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace SqlServerDriver.Backend.Sql.Types
{
  static class SqlServerTypes
  {
    public static readonly BigInt BigInt;
    public static readonly Binary Binary;
    public static readonly Bit Bit;
    public static readonly Char Char;
    public static readonly Date Date;
    public static readonly DateTime DateTime;
    public static readonly DateTime2 DateTime2;
    public static readonly DateTimeOffset DateTimeOffset;
    public static readonly Decimal Decimal;
    public static readonly Float Float;
    public static readonly Image Image;
    public static readonly Integer Int;
    public static readonly Money Money;
    public static readonly NChar NChar;
    public static readonly NText NText;
    public static readonly NVarChar NVarChar;
    public static readonly Real Real;
    public static readonly SmallDateTime SmallDateTime;
    public static readonly SmallInt SmallInt;
    public static readonly SmallMoney SmallMoney;
    public static readonly Text Text;
    public static readonly Time Time;
    /// <summary>
    /// Geometry and Geography share the UDT class and differ only by name.
    /// </summary>
    public static readonly UDT Geometry;
    public static readonly UDT Geography;
    public static readonly TimeStamp TimeStamp;
    public static readonly TinyInt TinyInt;
    public static readonly UniqueIdentifier UniqueIdentifier;
    public static readonly VarBinary VarBinary;
    public static readonly VarChar VarChar;
    public static readonly Xml Xml;
    public static readonly Variant Variant;

    /// <summary>
    /// Lookup source for Of; a field missing from this list cannot be found by name and would come
    /// back as a fresh UDT instead.
    /// </summary>
    private static readonly List<SqlServerType> TypesCache;

    /// <summary>
    /// The fields are assigned before the list is built, because the list reads them and would
    /// otherwise hold nulls.
    /// </summary>
    static SqlServerTypes()
    {
      BigInt = new BigInt();
      Binary = new Binary();
      Bit = new Bit();
      Char = new Char();
      Date = new Date();
      DateTime = new DateTime();
      DateTime2 = new DateTime2();
      DateTimeOffset = new DateTimeOffset();
      Decimal = new Decimal();
      Float = new Float();
      Image = new Image();
      Int = new Integer();
      Money = new Money();
      NChar = new NChar();
      NText = new NText();
      NVarChar = new NVarChar();
      Real = new Real();
      SmallDateTime = new SmallDateTime();
      SmallInt = new SmallInt();
      SmallMoney = new SmallMoney();
      Text = new Text();
      Time = new Time();
      Geometry = new UDT("geometry");
      Geography = new UDT("geography");
      TimeStamp = new TimeStamp();
      TinyInt = new TinyInt();
      UniqueIdentifier = new UniqueIdentifier();
      VarBinary = new VarBinary();
      VarChar = new VarChar();
      Xml = new Xml();
      Variant = new Variant();

      TypesCache = new List<SqlServerType>
      {
          BigInt,
          Binary,
          Bit,
          Char,
          Date,
          DateTime,
          DateTime2,
          DateTimeOffset,
          Decimal,
          Float,
          Image,
          Int,
          Money,
          NChar,
          NText,
          NVarChar,
          Real,
          SmallDateTime,
          SmallInt,
          SmallMoney,
          Text,
          Time,
          Geometry,
          Geography,
          TimeStamp,
          TinyInt,
          UniqueIdentifier,
          VarBinary,
          VarChar,
          Xml,
          Variant
      };
    }

    /// <summary>
    /// Of("REAL") returns the shared Real instance. An unmatched name builds a new UDT on every
    /// call, which is not cached. SingleOrDefault throws if two cached names match the same input.
    /// </summary>
    public static SqlServerType Of(string name)
    {
      return TypesCache.SingleOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase))
             ?? new UDT(name);
    }
  }
}
