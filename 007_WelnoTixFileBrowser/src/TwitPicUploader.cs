/*
 * Uploads a photo to TwitPic in the background and reports progress through IActivityReporter
 * properties and change notifications. Credentials come either from a "user|password"
 * configuration string read at construction or from Connect. TweetPhoto writes the bitmap as a
 * JPEG over the photo's local copy, stores the message and path in fields, and queues UploadPhoto
 * on the thread pool. UploadPhoto reads those fields, builds a multipart form body, and streams it
 * in 1 KB blocks while updating DownloadAmount. Each DownloadAmount change raises notifications
 * for the derived size, percent, rate and time properties. The worker calls SetActionComplete
 * whether the upload succeeds or throws.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Media.Imaging;

using WelnoTix.Base;

namespace WelnoTix.FileBrowser
{
  public class TwitPicUploader : IActivityReporter, System.ComponentModel.INotifyPropertyChanged
  {
    /// <summary>
    /// UploadPhoto uses API_UPLOAD_URL when the message is null or empty, and
    /// API_UPLOAD_AND_POST_URL otherwise.
    /// </summary>
    private const String API_UPLOAD_URL = "https://twitpic.com/api/upload";
    private const String API_UPLOAD_AND_POST_URL = "https://twitpic.com/api/uploadAndPost";

    /// <summary>
    /// Progress state is written by UploadPhoto on the worker thread and read by the derived
    /// display properties; sizes are in bytes.
    /// </summary>
    protected DateTime dt_DownloadStartTime = DateTime.MinValue;
    protected int i_TotalDownloadSize;
    protected int i_AmountDownloaded;
    protected String s_ActionVerb = "Uploading TwitPic...";
    private double d_Rate;

    #region IActivityReporter Members

    /// <summary>
    /// StartTime of the Download
    /// </summary>
    public virtual DateTime DownloadStartTime
    {
      get { return dt_DownloadStartTime; }
      set { dt_DownloadStartTime = value; }
    }

    /// <summary>
    /// Total Download Size
    /// </summary>
    public virtual int DownloadSize
    {
      get { return i_TotalDownloadSize; }
      set
      {
        i_TotalDownloadSize = value;

        //Report changes to observers
        OnPropertyChanged("DownloadSize");
        OnPropertyChanged("TotalActionSize");
      }
    }

    public virtual int DownloadAmount
    {
      get { return i_AmountDownloaded; }
      set
      {
        i_AmountDownloaded = value;

        //Report changes to observers
        OnPropertyChanged("DownloadAmount");
        OnPropertyChanged("ActionCompletedSize");
        OnPropertyChanged("PercentComplete");
        // EstTimeToComplete is raised before ProgressRate, so a listener reading them in that
        // order gets an estimate based on the previously computed rate.
        OnPropertyChanged("EstTimeToComplete");
        OnPropertyChanged("ProgressRate");
      }
    }

    public virtual String ObjectName
    {
      get { return "TwitPic Uploader"; }
    }

    public virtual String ObjectType
    {
      get { return "UserControl"; }
    }

    public virtual String ObjectDomain
    {
      get { return ""; }
    }

    public virtual String SizeUnits
    {
      get { return "KB"; }
    }

    public virtual String ActionVerb
    {
      get { return s_ActionVerb; }
    }
    public virtual String TotalActionSize
    {
      get
      {
        // Bytes are divided by 1024 as integers before the cast, so 1500 bytes shows as "1KB" and
        // anything under 1024 shows as "0KB".
        if (i_TotalDownloadSize > 0)
          return ((Double)(i_TotalDownloadSize / 1024)).ToString("N0") + "KB";
        else
          return "0KB";
      }
    }
    public virtual String ActionCompletedSize
    {
      get
      {
        if (i_AmountDownloaded > 0)
          return ((Double)(i_AmountDownloaded / 1024)).ToString("N0") + "KB";
        else
          return "0KB";
      }
    }

    public virtual Double PercentComplete
    {
      get
      {
        // Returns a fraction, not a percentage: 512 of 2048 bytes gives 0.25.
        if (i_AmountDownloaded > 0)
          return (Double)i_AmountDownloaded / (Double)i_TotalDownloadSize;
        else
          return 0;
      }
    }
    public virtual String ProgressRate
    {
      get
      {
        if (i_AmountDownloaded > 0)
        {
          // The rate is KB per second since DownloadStartTime and is kept in d_Rate for
          // EstTimeToComplete; 2048 bytes after 4 seconds gives 2 / 4 = 0.5 KBps.
          TimeSpan ts = DateTime.UtcNow - dt_DownloadStartTime;
          d_Rate = (i_AmountDownloaded / 1024) / ts.TotalSeconds;
          return d_Rate.ToString("N1") + "KBps";
        }
        else
          return "0KBps";
      }
    }

    public virtual String EstTimeToComplete
    {
      get
      {
        // Depends on d_Rate from an earlier ProgressRate read, so this shows "Calculating.." until
        // the rate has been read once and is positive.
        if (i_AmountDownloaded > 0 && d_Rate > 0)
        {
          // With 10240 bytes total, 2048 sent and a rate of 0.5 KBps, 8 KB left / 0.5 = 16 s,
          // shown as "0min 16sec"; whole hours are dropped by the format.
          var kILeft = ((Double)(i_TotalDownloadSize - i_AmountDownloaded) / 1024);
          var s = kILeft / d_Rate;
          TimeSpan ts = TimeSpan.FromSeconds(s);

          return ts.Minutes + "min " + ts.Seconds + "sec";
        }
        else
          return "Calculating..";
      }
    }

    /// <summary>
    /// Set to indicate that whatever the object was doing is
    /// done (completed or cancelled)
    /// </summary>
    public virtual void SetActionComplete()
    {
      lock (this)
      {
        // Handlers run under the lock on this instance and on the calling thread, which is the
        // thread pool when UploadPhoto calls this.
        if (ActionComplete != null)
          ActionComplete(this);
      }
    }

    public virtual void CancelAction()
    {
      // Drops every subscriber, so a later SetActionComplete notifies no one; the running upload
      // itself continues.
      ActionComplete = null;
    }

    /// <summary>
    /// Event to let subscribers know that the action is complete.
    /// </summary>
    public event Action<IActivityReporter> ActionComplete;

    /// <summary>
    /// Event to track monitoring object properties
    /// </summary>
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(String propName)
    {
      if (PropertyChanged != null)
      {
        System.ComponentModel.PropertyChangedEventArgs args = new System.ComponentModel.PropertyChangedEventArgs(propName);

        // Handler exceptions are swallowed so a failing listener cannot abort the upload loop that
        // raises these events.
        try
        {
          PropertyChanged(this, args);
        }
        catch { }
      }
    }

    #endregion

    private bool b_Connected;
    private String s_TwitterUser;
    private String s_TwitterPwd;

    private String s_CurrentMsg;
    private String s_CurrentFilePath;

    public Boolean Connected { get { return b_Connected; } }
    public String TwitterUser { get { return s_TwitterUser; } }
    public String TwitterPwd { get { return s_TwitterPwd; } }

    public TwitPicUploader()
    {
      var connectStr = WelnoTixConfig.Instance.TwitterConnect;

      if (!String.IsNullOrEmpty(connectStr))
      {
        var token = connectStr;
        char[] delim = { '|' };
        // Expects exactly two non-empty pieces; empty pieces are dropped, so "u|" or "a|b|c" leave
        // the uploader unconnected.
        String[] tmpParts = token.Split(delim, StringSplitOptions.RemoveEmptyEntries);

        if (tmpParts != null && tmpParts.Length == 2)
        {
          s_TwitterUser = tmpParts[0];
          s_TwitterPwd = tmpParts[1];
          b_Connected = true;
        }
      }
    }

    /// <summary>
    /// Stores the credentials in memory and marks the uploader connected without contacting the
    /// server.
    /// </summary>
    public void Connect(String twitterUser, String twitterPwd)
    {
      s_TwitterUser = twitterUser;
      s_TwitterPwd = twitterPwd;

      b_Connected = true;
    }

    public void TweetPhoto(String msg, IPhoto photo, BitmapSource bs)
    {
      // The worker reads these fields when it runs, not when it is queued, so a second call before
      // then changes what the first upload sends.
      s_CurrentMsg = msg;
      s_CurrentFilePath = photo.LocalCopyFullPath;

      //Save the bitmap as a JPEG file
      var enc = new JpegBitmapEncoder();
      enc.QualityLevel = 90;
      enc.Frames.Add(BitmapFrame.Create(bs));

      // File.Create replaces any existing file at the photo's local copy path with the re-encoded
      // JPEG.
      using (var fs = File.Create(s_CurrentFilePath))
        enc.Save(fs);

      //Upload in the background
      ThreadPool.QueueUserWorkItem(UploadPhoto);
    }

    private void UploadPhoto(object state)
    {
      try
      {
        //Convert the image file to a byte array to pass along
        var twitPic = File.ReadAllBytes(s_CurrentFilePath);

        //Generate post objects 
        //Generate boundary
        String boundary = Guid.NewGuid().ToString();

        //Set target URL
        String twitterUrl = String.IsNullOrEmpty(s_CurrentMsg) ? API_UPLOAD_URL : API_UPLOAD_AND_POST_URL;

        //Create request object
        HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(twitterUrl);

        //Define request data format
        string charSet = "iso-8859-1";
        webRequest.PreAuthenticate = true;
        webRequest.AllowWriteStreamBuffering = true;
        webRequest.ContentType = String.Format("multipart/form-data; boundary={0}", boundary);

        //Set as an HTTP Post
        webRequest.Method = "POST";

        //Build up the post message header

        StringBuilder sb = new StringBuilder();
        string formDataBoundary = String.Format("--{0}", boundary);
        string formDataBoundaryFinal = String.Format("--{0}--", boundary);

        // AppendLine ends each line with Environment.NewLine. Parts are separated by "--" plus the
        // GUID boundary, and the body is closed by the final marker with its trailing "--".
        sb.AppendLine(formDataBoundary);

        string fileContentType = "image/jpeg";
        string formInfo = String.Format("Content-Disposition: file; name=\"{0}\"; filename=\"{1}\"", "media", Path.GetFileName(s_CurrentFilePath));
        // ISO-8859-1 maps each byte 0–255 to one char and back, so the JPEG bytes pass through the
        // StringBuilder and the GetBytes call below unchanged.
        string twitPicData = Encoding.GetEncoding(charSet).GetString(twitPic);

        sb.AppendLine(formInfo);
        sb.AppendLine(String.Format("Content-Type: {0}", fileContentType));
        sb.AppendLine();
        sb.AppendLine(twitPicData);

        sb.AppendLine(formDataBoundary);
        sb.AppendLine(String.Format("Content-Disposition: form-data; name=\"{0}\"", "username"));
        sb.AppendLine();
        sb.AppendLine(s_TwitterUser);

        sb.AppendLine(formDataBoundary);
        sb.AppendLine(String.Format("Content-Disposition: form-data; name=\"{0}\"", "password"));
        sb.AppendLine();
        sb.AppendLine(s_TwitterPwd);

        // Like the uploadAndPost URL chosen above, the message part is added only for a non-empty
        // message.
        if (!String.IsNullOrEmpty(s_CurrentMsg))
        {
          sb.AppendLine(formDataBoundary);
          sb.AppendLine(String.Format("Content-Disposition: form-data; name=\"{0}\"", "message"));
          sb.AppendLine();
          sb.AppendLine(s_CurrentMsg);
        }

        sb.AppendLine(formDataBoundaryFinal);

        //Convert to byte array, fix MIME encoding
        byte[] byteArray = Encoding.GetEncoding(charSet).GetBytes(sb.ToString());

        webRequest.ContentLength = byteArray.Length;
        int len = byteArray.Length;

        // Progress is reset before writing, and the size counted is the whole multipart body, not
        // just the image.
        DownloadStartTime = DateTime.UtcNow;
        DownloadSize = (int)webRequest.ContentLength;
        DownloadAmount = 0;

        //Write post to the request object
        using (Stream dataStream = webRequest.GetRequestStream())
        {
          int offset = 0;
          while (offset < len)
          {
            int remaining = len - offset;
            // Writing in 1024-byte blocks updates progress after each one; 2500 bytes go out as
            // 1024, 1024 and 452, with DownloadAmount at 1024, 2048 and 2500.
            int blockSize = remaining > 1024 ? 1024 : remaining;
            dataStream.Write(byteArray, offset, blockSize);
            offset += blockSize;

            //Update download statistics
            DownloadAmount = offset;
          }
        }

        //Read the response
        WebResponse webResponse = webRequest.GetResponse();
        // The response body is read to the end and then released.
        using (Stream responseStream = webResponse.GetResponseStream())
        {
          StreamReader reader = new StreamReader(responseStream);
          String xmlResponse = reader.ReadToEnd();
          reader.Close();

        }

        SetActionComplete();
      }
      catch (Exception ex)
      {
        // Failures are logged and still signal completion, so subscribers are notified in both
        // outcomes.
        WelnoTixConfig.Instance.LogError(ex);
        SetActionComplete();
      }
    }

    /// <summary>
    /// Clears the stored credentials in memory only; the configuration string is left unchanged.
    /// </summary>
    internal void Disconnect()
    {
      s_TwitterUser = null;
      s_TwitterPwd = null;
    }
  }
}
