namespace Garmerel.Utils
{
    /// <summary>
    /// Plain lazy singleton: the first read of Instance creates it.
    /// </summary>
    public class FastSingleton<T> where T : class, new()
    {
        private static T _instance;

        public static T Instance
        {
            get { return _instance ?? (_instance = new T()); }
        }
    }
}
