namespace Util.Object
{
    /// <summary>
    /// One shared instance of T per process, created on first use.
    /// </summary>
    public static class Singleton<T> where T : class, new()
    {
        private static readonly object syncRoot = new object();
        private static T uniqueInstance;

        public static T UniqueInstance
        {
            get
            {
                if (uniqueInstance == null)
                {
                    lock (syncRoot)
                    {
                        if (uniqueInstance == null)
                            uniqueInstance = new T();
                    }
                }
                return uniqueInstance;
            }
        }
    }
}
