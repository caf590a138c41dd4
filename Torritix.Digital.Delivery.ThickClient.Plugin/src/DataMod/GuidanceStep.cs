using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.DataMod;

/// <summary>
///     A step data mod
/// </summary>
public class GuidanceStep : ObservableRecipient
{
    /// <summary>
    /// GuidanceStep Constructor 
    /// </summary>
    public GuidanceStep()
    {

    }
    /// <summary>
    /// GuidanceStep Constructor
    /// </summary>
    /// <param name="text"></param>
    /// <param name="isBulletCountList"></param>
    /// <param name="bulletIcon"></param>
    public GuidanceStep(string text, bool isBulletCountList,string bulletIcon)
    {
        Text = text;
        BulletList = bulletIcon;
        // Exactly one marker is visible: the number for counted lists, otherwise the bullet, and
        // the other is collapsed so it takes no layout space.
        if (isBulletCountList)
        {
            IsBulletCountVisible = Visibility.Visible;
            IsBulletListVisible = Visibility.Collapsed;
        }
        else
        {
            IsBulletCountVisible = Visibility.Collapsed;
            IsBulletListVisible = Visibility.Visible;
        }
    }
    private string _text = string.Empty;
    private string _bulletList = string.Empty;
    /// <summary>
    /// Both markers start Hidden with the parameterless constructor, so neither shows but each
    /// still reserves its space.
    /// </summary>
    private Visibility _isBulletListVisible = Visibility.Hidden;
    private Visibility _isBulletCountVisible = Visibility.Hidden;

    /// <summary>
    ///     Gets or sets the step text
    /// </summary>
    public string Text
    {
        get => _text;
        set => SetProperty(ref _text, value);
    }
    /// <summary>
    ///     Gets or sets the step bullet
    /// </summary>
    public string BulletList
    {
        get => _bulletList;
        set => SetProperty(ref _bulletList, value);
    }

    /// <summary>
    ///     Gets or sets the visibility of the bullet list marker
    /// </summary>
    public Visibility IsBulletListVisible
    {
        get => _isBulletListVisible;
        set => SetProperty(ref _isBulletListVisible, value);
    }

    /// <summary>
    ///     Gets or sets the visibility of the bullet count
    /// </summary>
    public Visibility IsBulletCountVisible
    {
        get => _isBulletCountVisible;
        set => SetProperty(ref _isBulletCountVisible, value);
    }
}
