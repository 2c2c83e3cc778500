// Stand-in for the contracts library JdbcDriver.Backend.Contracts, which can't be had here: only the types and members the project uses.
namespace JdbcDriver.Backend.Contracts.Models;

public abstract class RdGetValueResponse;

public class RdNullResponse : RdGetValueResponse;

public class RdGetStringResponse(string? value) : RdGetValueResponse
{
    public string? Value { get; } = value;
}

public class RdGetBooleanResponse(bool value) : RdGetValueResponse
{
    public bool Value { get; } = value;
}

public class RdGetByteResponse(byte value) : RdGetValueResponse
{
    public byte Value { get; } = value;
}

public class RdGetShortResponse(short value) : RdGetValueResponse
{
    public short Value { get; } = value;
}

public class RdGetIntResponse(int value) : RdGetValueResponse
{
    public int Value { get; } = value;
}

public class RdGetLongResponse(long value) : RdGetValueResponse
{
    public long Value { get; } = value;
}

public class RdGetFloatResponse(float value) : RdGetValueResponse
{
    public float Value { get; } = value;
}

public class RdGetDoubleResponse(double value) : RdGetValueResponse
{
    public double Value { get; } = value;
}

public class RdGetBytesResponse(byte[]? value) : RdGetValueResponse
{
    public byte[]? Value { get; } = value;
}

public class RdGetDateResponse(Date? value) : RdGetValueResponse
{
    public Date? Value { get; } = value;
}

public class RdGetTimeResponse(TimeSpan value) : RdGetValueResponse
{
    public TimeSpan Value { get; } = value;
}

public class RdGetDateTimeResponse(DateTime value) : RdGetValueResponse
{
    public DateTime Value { get; } = value;
}

/// <summary>A decimal as its exact text (java.math.BigDecimal).</summary>
public class RdGetBigDecimalResponse(string? value) : RdGetValueResponse
{
    public string? Value { get; } = value;
}

public class RdGetDateTimeOffsetResponse(DateTimeOffset value) : RdGetValueResponse
{
    public DateTimeOffset Value { get; } = value;
}

public class RdGetTimeOffsetResponse(DateTimeOffset value) : RdGetValueResponse
{
    public DateTimeOffset Value { get; } = value;
}

public class RdGetGuidResponse(Guid value) : RdGetValueResponse
{
    public Guid Value { get; } = value;
}
