using System;
using System.IO;
using System.Net;
using System.Text;

namespace WelnoTix.PicasaWAService
{
    /// <summary>
    /// Builds a multipart/related POST for the Picasa feeds. The parts are written to
    /// OutputStream; the caller copies that into the request and sets ContentLength itself.
    /// </summary>
    public class MultipartRequest
    {
        private HttpWebRequest m_Request;
        private Stream m_OutputStream;
        private string s_Boundary = "END_OF_PART_" + DateTime.UtcNow.Ticks.ToString();

        public HttpWebRequest Request
        {
            get { return m_Request; }
        }

        public Stream OutputStream
        {
            get { return m_OutputStream; }
            set { m_OutputStream = value; }
        }

        public MultipartRequest(PicasaConnector connector, string url)
        {
            m_Request = (HttpWebRequest)WebRequest.Create(url);
            m_Request.Method = "POST";
            m_Request.ContentType = "multipart/related; boundary=\"" + s_Boundary + "\"";
            m_Request.Headers.Add("MIME-version", "1.0");
            if (connector.AccessToken != null)
            {
                m_Request.Headers.Add("Authorization: GoogleLogin auth=" + connector.AccessToken);
            }
        }

        /// <summary>
        /// The first part is preceded by the preamble line.
        /// </summary>
        public void BeginPart(bool first = false)
        {
            if (first)
                Write("Media multipart posting\r\n");
            Write("--" + s_Boundary + "\r\n");
        }

        /// <summary>
        /// header carries its own line end; the last header is followed by the blank line that
        /// starts the content.
        /// </summary>
        public void AddHeader(string header, bool last)
        {
            Write(header);
            if (last)
                Write("\r\n");
        }

        public void WriteContent(string content)
        {
            Write(content);
        }

        public void WritePartialContent(byte[] buffer, int offset, int count)
        {
            m_OutputStream.Write(buffer, offset, count);
        }

        public void EndPartialContent()
        {
            Write("\r\n");
        }

        /// <summary>
        /// Only the last part writes the closing boundary; the next BeginPart writes the others.
        /// </summary>
        public void EndPart(bool last)
        {
            if (last)
                Write("--" + s_Boundary + "--\r\n");
        }

        public string GetResponseAsString()
        {
            WebResponse response = m_Request.GetResponse();
            string result;
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                result = reader.ReadToEnd();
            }
            response.Close();
            return result;
        }

        private void Write(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            m_OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
