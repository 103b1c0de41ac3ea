using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using System.Collections.ObjectModel;

namespace WelnoTix.AssetManager
{
	/// <summary>
	/// Abstract Base class with common attributes of a WelnoTix Asset Group
	/// Provides an OnPropertyChanged method for easy INotifyPropertyChanged updates
	/// </summary>
	public abstract class PixAssetGroup : INotifyPropertyChanged
	{
		protected string s_Name;				// name of asset group folder - no need for visibility
		protected string s_Description;
		protected string s_ThumbnailPath;
		protected string s_ThumbnailUrl;
		protected int i_InfoVersion;
		protected int i_ThumbVersion;

		public string Name 
		{
			get 
			{
				return s_Name;
			}
		}

		/// <summary>
		/// Set/Get description
		/// </summary>
		public string Description 
		{
			get
			{
				return s_Description;
			}
			set
			{
				s_Description = value;
			}
		}

		/// <summary>
		/// Get Thumbnail Path from manifest
		/// </summary>
		public string ThumbnailPath 
		{
			get 
			{
				return s_ThumbnailPath;
			}
		}

		/// <summary>
		/// Get/Set thumbnail Url
		/// </summary>
		public string ThumbnailURL 
		{
			get
			{
				return s_ThumbnailUrl;
			}
			set
			{
				s_ThumbnailUrl = value;
			}
		}

		/// <summary>
		/// Get/Set Information version
		/// </summary>
		public int InfoVersion 
		{
			get
			{
				return i_InfoVersion;
			}
			set
			{
				i_InfoVersion = value;
			}
		}

		/// <summary>
		/// Get/Set Thumbnail Information version
		/// </summary>
		public int ThumbVersion 
		{
			get
			{
				return i_ThumbVersion;
			}
			set
			{
				i_ThumbVersion = value;
			}
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="path">file path containing xml info</param>
		/// <param name="group">XmlElement containing group information</param>
		public PixAssetGroup(XmlElement group, string path)
		{
			// special case loading - read the group's own manifest
			if (group == null)
			{
				// path to asset group folder
				DirectoryInfo groupDirInfo = new DirectoryInfo(path);
				// path to its manifest file
				string grpPath = path + groupDirInfo.Name + ".xml";

				// The manifest path is the folder path followed by the folder's own name and
				// ".xml", so path must end with a directory separator. For example,
				// "C:\Assets\Stickers\" gives "C:\Assets\Stickers\Stickers.xml". Without the
				// trailing separator the name is glued onto the parent folder's text. A missing
				// file gives no error and leaves the fields unset.
				if (File.Exists(grpPath))
				{
					XmlDocument grpDoc = new XmlDocument();
					grpDoc.Load(grpPath);

					XmlNodeList grouplist = grpDoc.GetElementsByTagName("ASSET_GROUP");
					// Anything other than exactly one ASSET_GROUP element is skipped without an
					// error, so the group is left with a null name, description and thumbnail path
					// and zero versions.
					if ((grouplist != null) && (grouplist.Count == 1))
					{
						LoadInfo(grouplist[0] as XmlElement, path);
						return;
					}
				}
			}
			else
			{
				LoadInfo(group, path);
			}
		}

		/// <summary>
		/// Read info from xml element
		/// </summary>
		/// <param name="group">Xml element to read</param>
		/// <param name="path">base path to group</param>
		private void LoadInfo(XmlElement group, string path)
		{
			// name is the only source for Name, which has no setter, so it is fixed once loading
			// ends.
			s_Name = group.GetAttribute("name");
			s_Description = group.GetAttribute("desc");
			String ext = group.GetAttribute("thumb_ext");
			// The thumbnail file lives next to the group and is named from the group name. The
			// thumb_ext attribute must carry its own dot. For example, path "C:\Assets\Stickers\",
			// name "Cats" and ext ".png" give "C:\Assets\Stickers\Cats_thumb.png". A missing
			// thumb_ext leaves no extension.
			s_ThumbnailPath = path + s_Name + "_thumb" + ext;
			s_ThumbnailUrl = group.GetAttribute("thumb_url");
			// GetAttribute returns an empty string for a missing attribute, so int.Parse throws
			// here if info_ver or thumb_ver is absent or not a number. The exception leaves the
			// constructor, and the group is not created.
			i_InfoVersion = int.Parse(group.GetAttribute("info_ver"));
			i_ThumbVersion = int.Parse(group.GetAttribute("thumb_ver"));
		}

		/// <summary>
		/// Raise NotifyPropertyChanged event to update thumbpath binding
		/// </summary>
		internal void ThumbNailDownloadComplete()
		{
			// The path string does not change when the download completes. The event is raised so
			// that bindings read the same path again and reload the file that now exists there.
			OnPropertyChanged("ThumbnailPath");
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Fire a property changed event
		/// </summary>
		/// <param name="propName">property name changed</param>
		protected void OnPropertyChanged(string propName)
		{
			// With no subscribers, nothing is raised and no event args are allocated.
			if (PropertyChanged != null)
			{
				PropertyChangedEventArgs e = new PropertyChangedEventArgs(propName);

				// Swallow exceptions on propertychanged
				try 
				{ 
					PropertyChanged(this, e);
				}
				catch { }
			}
		}
	}

	#region WelnoTix Stickers, Celebrities, Frames, Seals and Adverts
	#region StickerGroup
	/// <summary>
	/// A Sticker Group class is a group of stickers
	/// </summary>
	public class StickerGroup : PixAssetGroup
	{
		/// <summary>
		/// The collection instance is created once and never replaced, so bindings to Stickers keep
		/// seeing adds and removes.
		/// </summary>
		private ObservableCollection<Sticker> lst_Stickers = new ObservableCollection<Sticker>();

		public ObservableCollection<Sticker> Stickers
		{
			get
			{
				return lst_Stickers;
			}
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="path">path to sticker manifest</param>
		/// <param name="group">element that contains information for this loading sticker group</param>
		public StickerGroup(XmlElement group, string path) : base(group, path)
		{
		}

		/// <summary>
		/// Add a sticker to the sticker collection
		/// </summary>
		/// <param name="sticker">Sticker to add</param>
		internal void AddSticker(Sticker sticker)
		{
			// The duplicate check and the add run under one lock, so two callers cannot both pass
			// Contains with the same item. Contains uses the item's Equals, and an item already
			// present is ignored.
			lock (lst_Stickers)
			{
				if (!lst_Stickers.Contains(sticker))
				{
					lst_Stickers.Add(sticker);
				}
			}
		}

		/// <summary>
		/// Remove Sticker from asset group based on ID
		/// </summary>
		/// <param name="id">Id of sticker to remove</param>
		internal void RemoveSticker(string id)
		{
			// The search and the removal share one lock, so the item found cannot be removed by
			// another caller between the two steps. Only the first item with a matching ID is
			// removed, and an unknown ID does nothing.
			lock (lst_Stickers)
			{
				Sticker sticker = null;
				// The match is saved and removed after the loop, because removing from the
				// collection while enumerating it would throw.
				foreach (Sticker sitem in lst_Stickers)
				{
					if (sitem.ID == id)
					{
						sticker = sitem;
						break;
					}
				}

				if (sticker != null)
				{
					lst_Stickers.Remove(sticker);
				}
			}
		}
	}
	#endregion

	#region CelebrityGroup
	/// <summary>
	/// A Celebrity Group
	/// </summary>
	public class CelebrityGroup : PixAssetGroup
	{
		private ObservableCollection<Celebrity> lst_Celebrities = new ObservableCollection<Celebrity>();

		public ObservableCollection<Celebrity> Celebrities
		{
			get
			{
				return lst_Celebrities;
			}
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="path">path to celebrity manifest</param>
		/// <param name="group">element that contains information for this loading celebrity group</param>
		public CelebrityGroup(XmlElement group, string path) : base(group, path)
		{
		}

		/// <summary>
		/// Add a celebrity to the celebrity collection
		/// </summary>
		/// <param name="celeb">Celebrity to add</param>
		internal void AddCelebrity(Celebrity celeb)
		{
			// The duplicate check and the add run under one lock. Contains uses the item's Equals,
			// and an item already present is ignored.
			lock (lst_Celebrities)
			{
				if (!lst_Celebrities.Contains(celeb))
				{
					lst_Celebrities.Add(celeb);
				}
			}
		}

		/// <summary>
		/// Remove celebrity from asset group based on ID
		/// </summary>
		/// <param name="id">Id of celebrity to remove</param>
		internal void RemoveCelebrity(string id)
		{
			// Only the first matching ID is removed, after the loop ends. An unknown ID does
			// nothing.
			lock (lst_Celebrities)
			{
				Celebrity celb = null;
				foreach (Celebrity citem in lst_Celebrities)
				{
					if (citem.ID == id)
					{
						celb = citem;
						break;
					}
				}

				if (celb != null)
				{
					lst_Celebrities.Remove(celb);
				}
			}
		}
	}
	#endregion

	#region FrameGroup
	/// <summary>
	/// A Frame Group
	/// </summary>
	public class FrameGroup : PixAssetGroup
	{
		private ObservableCollection<PhotoFrame> lst_Frames = new ObservableCollection<PhotoFrame>();

		public ObservableCollection<PhotoFrame> Frames
		{
			get
			{
				return lst_Frames;
			}
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="path">path to frame manifest</param>
		/// <param name="group">element that contains information for this loading frame group</param>
		public FrameGroup(XmlElement group, string path)
			: base(group, path)
		{
		}

		/// <summary>
		/// Add a frame to the frame collection
		/// </summary>
		/// <param name="frame">Frame to add</param>
		internal void AddFrame(PhotoFrame frame)
		{
			// The duplicate check and the add run under one lock. Contains uses the item's Equals,
			// and an item already present is ignored.
			lock (lst_Frames)
			{
				if (!lst_Frames.Contains(frame))
				{
					lst_Frames.Add(frame);
				}
			}
		}

		/// <summary>
		/// Remove frame from asset group based on ID
		/// </summary>
		/// <param name="id">Id of frame to remove</param>
		internal void RemoveFrame(string id)
		{
			// Only the first matching ID is removed, after the loop ends. An unknown ID does
			// nothing.
			lock (lst_Frames)
			{
				PhotoFrame frame = null;
				foreach (PhotoFrame fitem in lst_Frames)
				{
					if (fitem.ID == id)
					{
						frame = fitem;
						break;
					}
				}

				if (frame != null)
				{
					lst_Frames.Remove(frame);
				}
			}
		}
	}
	#endregion

	#region TextSealGroup
	/// <summary>
	/// Text Seal Group
	/// </summary>
	public class TextSealGroup : PixAssetGroup
	{
		private ObservableCollection<TextSeal> lst_Seals = new ObservableCollection<TextSeal>();

		public ObservableCollection<TextSeal> TextSeals
		{
			get
			{
				return lst_Seals;
			}
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="path">path to Text Seal manifest</param>
		/// <param name="group">element that contains information for this loading text seal group</param>
		public TextSealGroup(XmlElement group, string path) : base(group, path)
		{
		}

		/// <summary>
		/// Add a TextSeal to the TextSeal collection
		/// </summary>
		/// <param name="ts">TextSeal to add</param>
		internal void AddTextSeal(TextSeal ts)
		{
			// The duplicate check and the add run under one lock. Contains uses the item's Equals,
			// and an item already present is ignored.
			lock (lst_Seals)
			{
				if (!lst_Seals.Contains(ts))
				{
					lst_Seals.Add(ts);
				}
			}
		}

		/// <summary>
		/// Remove seal from asset group based on ID
		/// </summary>
		/// <param name="id">Id of seal to remove</param>
		internal void RemoveTextSeal(string id)
		{
			// Only the first matching ID is removed, after the loop ends. An unknown ID does
			// nothing.
			lock (lst_Seals)
			{
				TextSeal tse = null;
				foreach (TextSeal sitem in lst_Seals)
				{
					if (sitem.ID == id)
					{
						tse = sitem;
						break;
					}
				}

				if (tse != null)
				{
					lst_Seals.Remove(tse);
				}
			}
		}
	}
	#endregion

	#region AdGroup
	/// <summary>
	/// Ad Group
	/// </summary>
	public class AdGroup : PixAssetGroup
	{
		private ObservableCollection<Ad> lst_Ads = new ObservableCollection<Ad>();

		public ObservableCollection<Ad> Ads
		{
			get
			{
				return lst_Ads;
			}
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="path">path to Ad manifest</param>
		/// <param name="group">element that contains information for this loading ad group</param>
		public AdGroup(XmlElement group, string path)
			: base(group, path)
		{
		}
		
		/// <summary>
		/// Add a Ad to the Ad collection
		/// </summary>
		/// <param name="adv">Ad to add</param>
		internal void AddAd(Ad adv)
		{
			// The duplicate check and the add run under one lock. Contains uses the item's Equals,
			// and an item already present is ignored.
			lock (lst_Ads)
			{
				if (!lst_Ads.Contains(adv))
				{
					lst_Ads.Add(adv);
				}
			}
		}

		/// <summary>
		/// Remove ad from asset group based on ID
		/// </summary>
		/// <param name="id">Id of ad to remove</param>
		internal void RemoveAd(string id)
		{
			// Only the first matching ID is removed, after the loop ends. An unknown ID does
			// nothing.
			lock (lst_Ads)
			{
				Ad ad = null;
				foreach (Ad aitem in lst_Ads)
				{
					if (aitem.ID == id)
					{
						ad = aitem;
						break;
					}
				}

				if (ad != null)
				{
					lst_Ads.Remove(ad);
				}
			}
		}
	}
	#endregion

	#region PrintTemplateGroup
	/// <summary>
	/// Print Template Group methods for loading and removing templates
	/// </summary>
	public class PrintTemplateGroup : PixAssetGroup
	{
		private ObservableCollection<PrintTemplate> lst_Templates = new ObservableCollection<PrintTemplate>();

		public ObservableCollection<PrintTemplate> PrintTemplates
		{
			get
			{
				return lst_Templates;
			}
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="path">path to Print Template manifest</param>
		/// <param name="group">element that contains information for this loading print template group</param>
		public PrintTemplateGroup(XmlElement group, string path)
			: base(group, path)
		{
		}

		/// <summary>
		/// Add a PrintTemplate to the PrintTemplate collection
		/// </summary>
		/// <param name="pt">PrintTemplate to add</param>
		internal void AddTemplate(PrintTemplate pt)
		{
			// The duplicate check and the add run under one lock. Contains uses the item's Equals,
			// and an item already present is ignored.
			lock (lst_Templates)
			{
				if (!lst_Templates.Contains(pt))
				{
					lst_Templates.Add(pt);
				}
			}
		}

		/// <summary>
		/// Remove print template from asset group based on ID
		/// </summary>
		/// <param name="id">Id of pt to remove</param>
		internal void RemoveAd(string id)
		{
			// Only the first template with a matching ID is removed, after the loop ends. An
			// unknown ID does nothing.
			lock (lst_Templates)
			{
				PrintTemplate pTemplate = null;
				foreach (PrintTemplate titem in lst_Templates)
				{
					if (titem.ID == id)
					{
						pTemplate = titem;
						break;
					}
				}

				if (pTemplate != null)
				{
					lst_Templates.Remove(pTemplate);
				}
			}
		}
	}
	#endregion
	#endregion

	#region Asset Info and Thumb Info
	/// <summary>
	/// Asset Information class that provides version info for asset
	/// </summary>
	class AssetInfo
	{
		int i_InfoVersion;
		int i_ThumbVersion;
		int i_ContentVersion;

		internal int InfoVersion
		{
			get
			{
				return i_InfoVersion;
			}
		}

		internal int ThumbVersion 
		{
			get
			{
				return i_ThumbVersion;
			}
		}

		internal int ContentVersion 
		{
			get
			{
				return i_ContentVersion;
			}
		}

		/// <summary>
		/// The three versions are stored as given, and nothing is checked or compared here.
		/// </summary>
		internal AssetInfo(string id, int infoVer, int thumbVer, int contentVer)
		{
			i_InfoVersion = infoVer;
			i_ThumbVersion = thumbVer;
			i_ContentVersion = contentVer;
		}
	}

	/// <summary>
	/// Asset Information class that provides version info for thumbnail
	/// </summary>
	class ThumbInfo
	{
		string s_ID;
		string s_GroupName;
		PixAssetType e_AssetType;
		string s_ThumbnailPath;
		string s_ThumbURL;
		int i_ThumbVer;

		/// <summary>
		/// Tag is free for the caller to attach state to a pending thumbnail. This class never
		/// reads it.
		/// </summary>
		object m_Tag = null;

		internal string ID
		{
			get
			{
				return s_ID;
			}
		}

		internal string AssetGroup
		{
			get
			{
				return s_GroupName;
			}
		}

		internal PixAssetType AssetType
		{
			get
			{
				return e_AssetType;
			}
		}

		internal string ThumbnailPath
		{
			get
			{
				return s_ThumbnailPath;
			}
		}

		internal string ThumbURL
		{
			get
			{
				return s_ThumbURL;
			}
		}

		internal int ThumbVersion
		{
			get
			{
				return i_ThumbVer;
			}
		}

		internal object Tag
		{
			get
			{
				return m_Tag;
			}
			set
			{
				m_Tag = value;
			}
		}

		/// <summary>
		/// All values are fixed at construction, and only Tag can change afterwards.
		/// </summary>
		internal ThumbInfo(string id, string group, PixAssetType assetType, string thumbPath, string thumbUrl, int thumbVer)
		{
			s_ID = id;
			s_GroupName = group;
			e_AssetType = assetType;
			s_ThumbnailPath = thumbPath;
			s_ThumbURL = thumbUrl;
			i_ThumbVer = thumbVer;
		}
	}
	#endregion
}
