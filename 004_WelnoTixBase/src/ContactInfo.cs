/*
 * Holds a contact's name and e-mail fields plus field flags, built on ItemInfoBase, which receives
 * the ID and public URI part from the constructor.
 */
namespace WelnoTix.Base
{
    public class ContactInfo : ItemInfoBase
    {
        public override string 
            ID
        {
            get
            {
                return s_ID;
            }
        }
        #region IPhotoContact Members
        public ContactFields 
            DirtyFields;
        public ContactFields 
            SupportedFields;
        public string 
            Email
            , LastName
            , FirstName
            , NickName;
        /// <summary>
        /// Null names concatenate as empty text, so a contact with only LastName "Smith" set yields
        /// " Smith".
        /// </summary>
        public override string ToString()
        {
            
            return FirstName + " " + LastName;
        }
        #endregion

        public ContactInfo(string id, string pubUriPart)
            : base(id, pubUriPart)
        {
        }

    }
}
