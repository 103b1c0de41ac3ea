/*
 * Enumerates access tiers for content, from everyone through fans to premium, numbered from zero.
 */
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Controls;

namespace WelnoTix.AssetManager
{
    public enum LicenseType
    {
        AvailableToAll = 0,
        AvailableToFans = 1,
        AvailableToPremium = 2
    };
}
