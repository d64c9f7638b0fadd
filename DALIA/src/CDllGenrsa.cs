/*
 * Calls two native library functions through platform invoke with the C calling convention,
 * passing file and folder paths as strings. Any managed exception from a call becomes a return of
 * -1, with its text left in ErrMess.
 */
using System.Runtime.InteropServices; 
using System.Windows.Forms;

public class CDllGenrsa
{
     [DllImport("dllgenrsa1010T3.dll", EntryPoint = "genrsa", CallingConvention=CallingConvention.Cdecl)]
     static extern int genrsa1010( string sFicEnt, string sFicSor, string sRepTab, string sFicUM, string sFicTrans, string sPathLog, string sPathDiff,string sLogCim,string VersionGenrsa) ;
     [DllImport("dllgenrsap1010T3.dll", EntryPoint = "genrsap", CallingConvention=CallingConvention.Cdecl)]
     static extern int genrsap1010( string sFicEnt, string sFicSor, string sRepTab, string sFicUM, string sFicTrans, string sPathLog, string sPathDiff,string sPathLogCim, string sVerAgraf,string sPathErr);
    /// <summary>
    /// Holds the text of the last failure. It is never cleared on success, so read it only after a
    /// call returns -1.
    /// </summary>
    public string ErrMess = "";
    public int lance_DllGenrsa( string sFicEnt, string sFicSor, string sRepTab, string sFicUM, string sFicTrans, string sPathLog, string sPathDiff,string sLogCim,string sVerGenrsa )
    {
          try
          {
               return genrsa1010( sFicEnt, sFicSor, sRepTab, sFicUM, sFicTrans, sPathLog, sPathDiff,sLogCim,sVerGenrsa ) ;
          }
          catch( System.NullReferenceException ) 
          {
               ErrMess = "Le module d'anonymisation est introuvable."; 
               return -1;
          }
          catch (System.Exception LastErr)
          {
              // Other exceptions keep their own message, for example those raised when the library
              // or its entry point cannot be loaded.
              ErrMess = LastErr.Message;
              return -1;
          }
     }
     public int lance_DllAgraf( string sFicEnt, string sFicSor, string sRepTab, string sFicUM, string sFicTrans, string sPathLog, string sPathDiff,string sPathErr, string sPathLogCim,string sVerAgraf )
     {
          try
          {
               // The native function takes the error path last, so sPathErr moves from eighth
               // place in this method's parameters to tenth in the call.
               return genrsap1010( sFicEnt, sFicSor, sRepTab, sFicUM, sFicTrans, sPathLog, sPathDiff,sPathLogCim, sVerAgraf,sPathErr ) ;
          }
          catch( System.NullReferenceException ) 
          {
               ErrMess = "Le module d'anonymisation est introuvable" ; 
               return -1;
          }
          catch (System.Exception LastErr)
          {
              ErrMess = LastErr.Message;
              return -1;
          }
     }
}
