/*
 * Maps SQL Server error numbers to five-character state code strings. A static constructor fills a
 * fixed lookup table once, before the class is first used. All three GetStateCode overloads end in
 * the (errorNumber, state) version, which returns the table entry when the error number is known
 * and otherwise builds a code from the state value. SqlServerExceptionConverter uses it to fill
 * the state code of each DbmsException it creates.
 */
using System.Text;
using Microsoft.Data.SqlClient;

namespace SqlServerDriver.Backend.Exceptions.Utils;

public static class SqlServerErrorStateCodeProvider
{
    /// <summary>
    /// Keyed by error number. It is written only in the static constructor and afterwards read only
    /// through TryGetValue, so its contents stay fixed after initialization.
    /// </summary>
    private static readonly Dictionary<int, string> StatesMap;

    static SqlServerErrorStateCodeProvider()
    {
        // Add throws on a repeated key. A duplicate error number below would make the static
        // constructor fail, and every later use of the class would then raise
        // TypeInitializationException, so each number must appear once.
        StatesMap = new Dictionary<int, string>();

        // Several error numbers share one code string. The table is keyed only by number, so the
        // order of entries has no effect on lookup; for example, 8162 is added before 8153.
        StatesMap.Add(102, "42000");
        StatesMap.Add(105, "37000");
        StatesMap.Add(109, "21S01");
        StatesMap.Add(110, "21S01");
        StatesMap.Add(113, "42000");
        StatesMap.Add(131, "37000");
        StatesMap.Add(168, "22003");
        StatesMap.Add(170, "37000");
        StatesMap.Add(174, "37000");
        StatesMap.Add(195, "42000");
        StatesMap.Add(201, "37000");
        StatesMap.Add(206, "22005");
        StatesMap.Add(207, "42S22");
        StatesMap.Add(208, "S0002");
        StatesMap.Add(210, "22007");
        StatesMap.Add(211, "22008");
        StatesMap.Add(213, "42000");
        StatesMap.Add(220, "22003");
        StatesMap.Add(229, "42000");
        StatesMap.Add(230, "42000");
        StatesMap.Add(232, "22003");
        StatesMap.Add(233, "23000");
        StatesMap.Add(234, "22003");
        StatesMap.Add(235, "22005");
        StatesMap.Add(236, "22003");
        StatesMap.Add(237, "22003");
        StatesMap.Add(238, "22003");
        StatesMap.Add(241, "22007");
        StatesMap.Add(242, "22008");
        StatesMap.Add(244, "22003");
        StatesMap.Add(245, "22018");
        StatesMap.Add(246, "22003");
        StatesMap.Add(247, "22005");
        StatesMap.Add(248, "22003");
        StatesMap.Add(249, "22005");
        StatesMap.Add(256, "22005");
        StatesMap.Add(257, "22005");
        StatesMap.Add(260, "42000");
        StatesMap.Add(262, "42000");
        StatesMap.Add(266, "25000");
        StatesMap.Add(272, "23000");
        StatesMap.Add(273, "23000");
        StatesMap.Add(277, "25000");
        StatesMap.Add(295, "22007");
        StatesMap.Add(296, "22008");
        StatesMap.Add(298, "22008");
        StatesMap.Add(305, "22005");
        StatesMap.Add(307, "42S12");
        StatesMap.Add(308, "42S12");
        StatesMap.Add(310, "22025");
        StatesMap.Add(409, "22005");
        StatesMap.Add(506, "22019");
        StatesMap.Add(512, "21000");
        StatesMap.Add(515, "23000");
        StatesMap.Add(517, "22008");
        StatesMap.Add(518, "22005");
        StatesMap.Add(519, "22003");
        StatesMap.Add(520, "22003");
        StatesMap.Add(521, "22003");
        StatesMap.Add(522, "22003");
        StatesMap.Add(523, "22003");
        StatesMap.Add(524, "22003");
        StatesMap.Add(529, "22005");
        StatesMap.Add(530, "23000");
        StatesMap.Add(532, "01001");
        StatesMap.Add(535, "22003");
        StatesMap.Add(542, "22008");
        StatesMap.Add(544, "23000");
        StatesMap.Add(547, "23000");
        StatesMap.Add(550, "44000");
        StatesMap.Add(611, "25000");
        StatesMap.Add(626, "25000");
        StatesMap.Add(627, "25000");
        StatesMap.Add(628, "25000");
        StatesMap.Add(911, "08004");
        StatesMap.Add(1007, "22003");
        StatesMap.Add(1010, "22019");
        StatesMap.Add(1205, "40001");
        StatesMap.Add(1211, "40001");
        StatesMap.Add(1505, "23000");
        StatesMap.Add(1508, "23000");
        StatesMap.Add(1774, "21S02");
        StatesMap.Add(1911, "42S22");
        StatesMap.Add(1913, "42S11");
        StatesMap.Add(2526, "37000");
        StatesMap.Add(2557, "42000");
        StatesMap.Add(2571, "42000");
        StatesMap.Add(2601, "23000");
        StatesMap.Add(2615, "23000");
        StatesMap.Add(2625, "40001");
        StatesMap.Add(2626, "23000");
        StatesMap.Add(2627, "23000");
        StatesMap.Add(2714, "S0001");
        StatesMap.Add(2760, "42000");
        StatesMap.Add(2812, "37000");
        StatesMap.Add(3110, "42000");
        StatesMap.Add(3309, "40001");
        StatesMap.Add(3604, "23000");
        StatesMap.Add(3605, "23000");
        StatesMap.Add(3606, "22003");
        StatesMap.Add(3607, "22012");
        StatesMap.Add(3621, "01000");
        StatesMap.Add(3701, "42S02");
        StatesMap.Add(3704, "42000");
        StatesMap.Add(3725, "23000");
        StatesMap.Add(3726, "23000");
        StatesMap.Add(3902, "25000");
        StatesMap.Add(3903, "25000");
        StatesMap.Add(3906, "25000");
        StatesMap.Add(3908, "25000");
        StatesMap.Add(3915, "25000");
        StatesMap.Add(3916, "25000");
        StatesMap.Add(3918, "25000");
        StatesMap.Add(3919, "25000");
        StatesMap.Add(3921, "25000");
        StatesMap.Add(3922, "25000");
        StatesMap.Add(3926, "25000");
        StatesMap.Add(3960, "S0005");
        StatesMap.Add(4415, "44000");
        StatesMap.Add(4613, "42000");
        StatesMap.Add(4618, "42000");
        StatesMap.Add(4712, "23000");
        StatesMap.Add(4834, "42000");
        StatesMap.Add(4924, "42S22");
        StatesMap.Add(4925, "42S21");
        StatesMap.Add(4926, "42S22");
        StatesMap.Add(5011, "42000");
        StatesMap.Add(5116, "42000");
        StatesMap.Add(5146, "22003");
        StatesMap.Add(5812, "42000");
        StatesMap.Add(6004, "42000");
        StatesMap.Add(6102, "42000");
        StatesMap.Add(6104, "37000");
        StatesMap.Add(6401, "25000");
        StatesMap.Add(7112, "40001");
        StatesMap.Add(7956, "42000");
        StatesMap.Add(7969, "25000");
        StatesMap.Add(8114, "37000");
        StatesMap.Add(8115, "22003");
        StatesMap.Add(8134, "22012");
        StatesMap.Add(8144, "37000");
        StatesMap.Add(8152, "22001");
        StatesMap.Add(8162, "37000");
        StatesMap.Add(8153, "01003");
        StatesMap.Add(8506, "25000");
        StatesMap.Add(10015, "22003");
        StatesMap.Add(10033, "42S12");
        StatesMap.Add(10055, "23000");
        StatesMap.Add(10065, "23000");
        StatesMap.Add(10095, "01001");
        StatesMap.Add(11010, "42000");
        StatesMap.Add(11011, "23000");
        StatesMap.Add(11040, "23000");
        StatesMap.Add(11045, "42000");
        StatesMap.Add(14126, "42000");
        StatesMap.Add(15247, "42000");
        StatesMap.Add(15323, "42S12");
        StatesMap.Add(15605, "42S11");
        StatesMap.Add(15622, "42000");
        StatesMap.Add(15626, "25000");
        StatesMap.Add(15645, "42S22");
        StatesMap.Add(16905, "24000");
        StatesMap.Add(16909, "24000");
        StatesMap.Add(16911, "24000");
        StatesMap.Add(16917, "24000");
        StatesMap.Add(16934, "24000");
        StatesMap.Add(16946, "24000");
        StatesMap.Add(16950, "24000");
        StatesMap.Add(16999, "24000");
        StatesMap.Add(17308, "42000");
        StatesMap.Add(17571, "42000");
        StatesMap.Add(18002, "42000");
        StatesMap.Add(18452, "28000");
        StatesMap.Add(18456, "28000");
        StatesMap.Add(18833, "42S12");
        StatesMap.Add(20604, "42000");
        StatesMap.Add(21049, "42000");
        StatesMap.Add(21166, "42S22");
        StatesMap.Add(21255, "42S21");
    }
        
    /// <summary>
    /// Uses the SqlError's own Number and State, so each error in a collection can get its own
    /// code.
    /// </summary>
    public static string GetStateCode(SqlError error)
    {
        return GetStateCode(error.Number, error.State);
    }

    /// <summary>
    /// SqlException.Number and State describe the exception as a whole; the SqlClient library takes
    /// them from the first error in its Errors collection.
    /// </summary>
    public static string GetStateCode(SqlException exception)
    {
        return GetStateCode(exception.Number, exception.State);
    }

    /// <summary>
    /// The state argument matters only when errorNumber has no table entry. A known number returns
    /// its mapped code whatever the state is.
    /// </summary>
    public static string GetStateCode(int errorNumber, int state)
    {
        // A single lookup decides the path; when it misses, the fallback below builds the code.
        if (StatesMap.TryGetValue(errorNumber, out var knownState))
        {
            return knownState;
        }

        // The fallback is "S" followed by the state, padded with leading zeros to at least four
        // characters. State 7 has length 1, so the loop adds three zeros and the result is
        // "S0007"; state 42 gives "S0042". A state of five or more digits gets no padding, so
        // 12345 gives "S12345".
        var builder = new StringBuilder("S");
        // The bound recomputes state.ToString() on each pass, but its value does not change. The
        // loop therefore runs 4 minus the digit count times, or not at all when that is zero or
        // less. A negative state keeps its minus sign after the zeros, so -1 becomes "S00-1".
        for (var i = 0; i < 4 - state.ToString().Length; i++)
        {
            builder.Append('0');
        }
        return builder.Append(state).ToString();
    }
}
