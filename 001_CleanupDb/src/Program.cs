namespace CleanupDb
{
    class Program
    {
        static void Main(string[] args)
        {
            CleanupDbClass dbClass = new CleanupDbClass();
            // A failed cleanup ends the process with exit code 1, so the caller can detect it.
            bool executionResult = dbClass.ExecuteCleanup(args);
            if (!executionResult)
            {
                System.Environment.ExitCode = 1;
            }
        }
    }
}
