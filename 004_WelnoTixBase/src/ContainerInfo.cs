/*
 * Describes a container with a name, description and creation date; ItemInfoBase keeps the ID and
 * public URI part passed to the constructor.
 */
using System;

namespace WelnoTix.Base
{
    public class ContainerInfo : ItemInfoBase
    {
        public override string 
            ID
        {
            get
            {
                return s_ID;
            }
        }
        #region IPhotoCollection Members
        public string 
            Name
            , Description
            ;
        public DateTime
            CreationDate;
        #endregion

        /// <summary>
        /// Gives Name as is, which stays null until it is set.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
        public ContainerInfo(string id, string pubUriPart)
            : base(id, pubUriPart)
        {
        }

    }
}
