/*
 * Holds a topic as both a four-part dotted string and a 32-bit number, with each constructor
 * deriving one form from the other, plus a settable usage count and read flag.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace WelnoTix.Base {
    class FeatureStatInfo {
        private uint i_TopicNo = 0;
        internal string TopicID { get { return s_TopicID; } }
        internal uint TopicNo { get { return i_TopicNo; } }
        private uint i_UsageCount = 0;
        internal uint UsageCount { get { return i_UsageCount; } set { i_UsageCount = value; } }
        private bool b_Read = false;
        internal bool IsRead { get { return b_Read; } set { b_Read = value; } }
        private string s_TopicID = "";
        internal FeatureStatInfo(string topicID) {
            if (String.IsNullOrEmpty(topicID)) {
                throw new ArgumentNullException();
            }
            // Exactly four parts are required, and each must parse as a byte (0 to 255), or
            // Byte.Parse throws.
            string[] numericIDItems = topicID.Split(new char[] { '.' });
            if (numericIDItems.Length != 4) {
                throw new ArgumentException(topicID);
            }
            byte[] topicBytes = new byte[4];
            int n = 0;
            foreach (string s in numericIDItems) {
                topicBytes[n++] = Byte.Parse(s);
            }
            i_TopicNo = BitConverter.ToUInt32(topicBytes, 0);
            s_TopicID = topicID;
        }

        internal FeatureStatInfo(uint TopicNo) {
            this.i_TopicNo = TopicNo;
            byte[] topicBytes = BitConverter.GetBytes(i_TopicNo);
            foreach (byte b in topicBytes) {
                s_TopicID += b + ".";
            }
            // Drops the trailing dot that the loop adds after the last byte.
            s_TopicID = s_TopicID.Remove(s_TopicID.Length - 1, 1);
        }       
    }
}
