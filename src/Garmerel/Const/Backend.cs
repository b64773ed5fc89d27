/*
 * Holds the project name, the file server and two ping endpoints, and two timeout values for
 * connectivity checks.
 */
namespace Garmerel.Const
{
   public class Backend
   {
      public const string PROJECT_NAME = "neon";
      public const string FILE_SERVER = "http://files.studio.example/neon/";
      public const string PING_URL_MAIN = "http://cdn5.studio.example/ping.txt";
      public const string PING_URL_ALTERNATIVE = "http://cdn2.studio.example/ping.txt";
      public const int PING_REQUEST_TIMEOUT = 2500;
      public const int INTERNET_CHECK_TIMEOUT = 5;
   }
}
