namespace FDMon.Tests
{
    internal static class TestData
    {
        /// <summary>
        /// Full path of a test log under Data/ in the test output.
        /// </summary>
        public static string Path(string name)
        {
            return System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Data", name);
        }
    }
}
