namespace WelnoTix.AssetManager
{
    public enum PixContentCopyrightType
    {
        PublicDomain = 0,
        /// <summary>
        /// Only PublicDomain is numbered explicitly, so this member is 1 and GFDL is 4.
        /// </summary>
        CreativeCommons_Attribution,
        CreativeCommons_Attribution_NoDerivs,
        CreativeCommons_Attribution_ShareAlike,
        GFDL
    }
}
