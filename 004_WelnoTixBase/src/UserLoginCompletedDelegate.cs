/*
 * Callback taking the user ID once a login completes; returns nothing.
 */
namespace WelnoTix.Base
{
    public delegate void UserLoginCompletedDelegate(string userID);
}
