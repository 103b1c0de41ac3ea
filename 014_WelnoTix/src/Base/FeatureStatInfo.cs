/*
 * Tracks a topic's usage count and read flag under an ID that can be given either as a four-part
 * dotted string or as the uint built from those four bytes. Each constructor derives the other
 * form, so both properties are always set.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace WelnoTix.Base
{
    internal class FeatureStatInfo
    {
        internal string TopicID { get { return s_TopicID; } }
        internal uint TopicNo { get { return i_TopicNo; } }
        internal uint UsageCount { get { return i_UsageCount; } set { i_UsageCount = value; } }
        internal bool IsRead { get { return b_Read; } set { b_Read = value; } }
        
        string s_TopicID = "";
        uint i_TopicNo = 0;
        uint i_UsageCount = 0;
        bool b_Read = false;

        internal FeatureStatInfo(string topicID)
        {
            if (String.IsNullOrEmpty(topicID))
            {
                throw new System.ArgumentNullException();
            }

            string[] array = topicID.Split('.');
            // A string without exactly three dots is rejected here, before any part is parsed.
            if (array.Length != 4)
            {
                throw new System.ArgumentException(topicID);
            }

            byte[] bytes = new byte[4];
            int count = 0;
            foreach (string str in array)
            {
                // Each part must parse as a byte from 0 to 255, or byte.Parse throws.
                bytes[count++] = byte.Parse(str);
            }
            i_TopicNo = System.BitConverter.ToUInt32(bytes, 0);
            s_TopicID = topicID;
        }

        internal FeatureStatInfo(uint TopicNo)
        {
            i_TopicNo = TopicNo;
            byte[] bytes = System.BitConverter.GetBytes(i_TopicNo);
            foreach (byte number in bytes)
            {
                s_TopicID += number + ".";
            }
            s_TopicID = s_TopicID.Remove(s_TopicID.Length - 1, 1);
        }
    }
}
