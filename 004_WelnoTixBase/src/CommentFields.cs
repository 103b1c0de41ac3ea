/*
 * Flag bits naming comment fields; combine them with bitwise OR.
 */
using System;

namespace WelnoTix.Base
{
    [Flags]
    public enum CommentFields : short
    {
        None = 0,
        ID = 1,
        CommentText = 2,
        CommentDateTime = 4,
        CommentingContactID = 8
    }
}
