/*
 * Interprets numeric command codes and status flags: GetUpdateCount returns the row count only for
 * a small fixed set of codes whose status has the 16 bit set, -1 for those codes when the bit is
 * clear, and 0 for every other code. IsDMLOrDDL reports whether a code is in a larger fixed set.
 */
namespace SqlServerDriver.Backend.Utils;

internal static class TdsExtensions
{
    public static int GetUpdateCount(int cmd, int status, int rowCount)
    {
        // Example: cmd 195 with status 16 and rowCount 3 returns 3; cmd 195 with status 0 returns
        // -1; cmd 100 returns 0 whatever the status.
        switch (cmd)
        {
            case 194:
            case 195:
            case 196:
            case 240:
            case 197:
            case 279:
                // -1 marks a listed command without a valid count, which keeps it apart from an
                // unlisted command, which gets 0.
                return IsUpdateCountValid(status) ? rowCount : -1;
        }

        return 0;
    }

    public static bool IsDMLOrDDL(int cmd)
    {
        // Every code in GetUpdateCount's list is also here, so any command that can yield a row
        // count is reported true.
        switch (cmd)
        {
            case 46:
            case 153:
            case 176:
            case 178:
            case 179:
            case 181:
            case 182:
            case 194:
            case 195:
            case 196:
            case 197:
            case 198:
            case 199:
            case 200:
            case 201:
            case 203:
            case 204:
            case 205:
            case 206:
            case 207:
            case 208:
            case 215:
            case 216:
            case 221:
            case 222:
            case 223:
            case 225:
            case 230:
            case 233:
            case 236:
            case 237:
            case 238:
            case 240:
            case 256:
            case 270:
            case 271:
            case 272:
            case 273:
            case 274:
            case 275:
            case 276:
            case 277:
            case 278:
            case 279:
            case 281:
            case 282:
            case 283:
            case 284:
            case 285:
            case 286:
            case 287:
            case 294:
            case 295:
            case 296:
            case 297:
            case 298:
            case 299:
            case 300:
            case 304:
            case 305:
            case 306:
            case 309:
            case 310:
            case 311:
            case 312:
            case 313:
            case 314:
            case 315:
            case 316:
            case 317:
            case 319:
            case 320:
            case 321:
            case 322:
            case 323:
            case 324:
            case 325:
            case 326:
            case 327:
            case 328:
            case 329:
            case 330:
            case 331:
            case 332:
            case 333:
            case 334:
            case 335:
            case 336:
            case 337:
            case 343:
            case 344:
            case 346:
            case 352:
            case 353:
            case 354:
            case 358:
            case 359:
            case 360:
            case 366:
            case 368:
            case 369:
            case 370:
            case 381:
            case 382:
            case 383:
            case 386:
            case 387:
            case 388:
            case 396:
            case 408:
            case 409:
            case 410:
            case 411:
            case 412:
            case 417:
            case 419:
            case 420:
            case 425:
                // Codes outside this list return false, including gaps between listed codes such
                // as 177 or 180.
                return true;
            default:
                return false;
        }
    }

    public static bool IsUpdateCountValid(int status)
    {
        // Only the bit with value 16 matters: status 17 or 48 counts as valid, 15 does not.
        return (status & 16) != 0;
    }
}
