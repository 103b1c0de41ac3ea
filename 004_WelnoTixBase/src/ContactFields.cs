/*
 * Flag bits naming contact fields, e.g. Email | FirstName equals 5.
 */
using System;

namespace WelnoTix.Base
{
    [Flags]
    public enum ContactFields : short
    {
        None = 0,
        Email = 1,
        LastName = 2,
        FirstName = 4,
        NickName = 8
    }
}
