namespace CleanupDb
{
    class Program
    {
        static void Main(string[] args)
        {
            CleanupDbClass dbClass = new CleanupDbClass();
            // The result is ignored, so the process exit code is 0 whether or not the cleanup
            // succeeded.
            bool executionResult = dbClass.ExecuteCleanup(args);
            if (!executionResult)
            {
            }
        }
    }
}
