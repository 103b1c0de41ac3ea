/*
 * Declares a class with no fields, properties or methods.
 */
namespace WelnoTix.Base
{
    public class PrintMethodInfo
    {
        #region IPhotoPrint Members
        #endregion
    }
}
