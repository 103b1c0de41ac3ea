/*
 * Holds one comment's data in public fields: ID, text, time, commenting contact, and flags for
 * changed and supported fields.
 */
using System;

namespace WelnoTix.Base
{
    public class CommentInfo
    {
        #region IPhotoComment Members
        public CommentFields 
            DirtyFields;
        public CommentFields 
            SupportedFields;
        #endregion

        public string 
            ID
            , CommentText;
        public DateTime 
            CommentDateTime;
        public string 
            CommentingContactID;
    }
}
