using System;
using System.Web;

namespace Welbeza.CustomControls
{
  //The start point for ProgressBar.
  internal class ProgressModule : IHttpModule
  {
    // define the type
    public delegate void UpdateProgressHandler(object source, EventArgs e);
    // define the event
    public event UpdateProgressHandler UpdateProgress;

    private void Application_BeginRequest(Object src, EventArgs e)
    {
      UploadComponent.Settings inf = UploadComponent.Settings.Current;

      if ( (inf.Advanced.EnableProgressBar) )
      {
        HttpApplication app = (HttpApplication)src;
        //Find the query fields...
        String uploadID = app.Request.QueryString[inf.QueryFields.UploadID];
        String dumpPath = app.Request.QueryString[inf.QueryFields.DumpPath];

        // Either field alone starts upload handling, so uploadID can be null when only a dump path
        // is given.
        if ( (uploadID != null) || (dumpPath != null) )
        {
          UploadComponent.StateInfo state = UploadComponent.ProgressUtils.CreateState(uploadID);

          // Listeners are told of the new state before the upload starts.
          DoUpdateProgress(state.ID);

          //This try is to make sure that state will always be finished.
          try
          {
            UploadComponent.TempFile.SetTempPath(inf.Advanced.TempDirectory, true);

            UploadComponent.ProgressUtils.DoUpload(this, app, state, inf, dumpPath);
          }
          catch(Exception ex)
          {
            if ( UploadComponent.Settings.Current.Advanced.LogExceptions )
              UploadComponent.Log.ExceptionDetails(ex);

            // The note is set before notifying so listeners see the error message.
            state.Note = String.Format(inf.Notes.Exception, ex.Message);

            //Let user know...
            DoUpdateProgress(state.ID);

            // Only access errors propagate to the pipeline; every other failure ends here once the
            // note has been reported, and the finally block still marks the state finished.
            if ( ex is UnauthorizedAccessException )
              throw ex;
            return;
          }
          finally
          {
            //A chance to do stuff after uploading...
            state.Finished = true;
          }
        }
      }
    }

    // define a raise event method
    internal void DoUpdateProgress(int inID)
    {
      // Init always adds a default handler, so this is null only if Init never ran.
      if ( UpdateProgress != null )
      {
        UploadComponent.ProgressEventArgs args = new UploadComponent.ProgressEventArgs();
        args.State = new UploadComponent.Progress(inID);
        UpdateProgress(this, args);
      }
    }

    #region IHttpModule Members

    public void Dispose()
    {
    }

    public void Init(HttpApplication context)
    {
      context.BeginRequest += new EventHandler(this.Application_BeginRequest);

      // add our handler as a default
      this.UpdateProgress += new UpdateProgressHandler(UploadComponent.Upload.error_event);
    }

    public String ModuleName
    {
      get { return "ProgressModule"; }
    }

    #endregion
  }
}
