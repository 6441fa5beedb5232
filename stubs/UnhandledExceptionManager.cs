// Stand-in for the outside LORROLIO.Support.Tools exception manager, which is not in the
// sources: it hooks unhandled exceptions and reads appSettings, the members AlreTor calls.
using System;
using System.Configuration;
using System.Threading;
using System.Windows.Forms;

namespace LORROLIO.Support.Tools.GalsaNo
{
  public class UnhandledExceptionManager
  {
    public static void AddHandler()
    {
      AppDomain.CurrentDomain.UnhandledException += ( s, e ) => Report( e.ExceptionObject as Exception );
      Application.ThreadException += ( s, e ) => Report( e.Exception );
    }

    public static string GetAppSetting( string name )
    {
      return ConfigurationManager.AppSettings[ name ];
    }

    private static void Report( Exception ex )
    {
      Console.Error.WriteLine( "Unhandled exception: " + ex );
    }
  }
}

namespace LORROLIO.Support.Tools.RetException
{
  public class UnhandledExceptionManager : LORROLIO.Support.Tools.GalsaNo.UnhandledExceptionManager
  {
  }
}
