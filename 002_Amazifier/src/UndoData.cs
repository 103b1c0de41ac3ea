/*
 * Plain data records for the undo history. An UndoData describes one editing step by its name,
 * action type, area, saved file names, size and an optional tag, and gathers any number of
 * PixElementUndo records for picture elements. Each PixElementUndo holds an element's asset,
 * placement, rotation, flips, stacking order, shadow, color and text settings. Neither class
 * checks or derives any value; each property stores and returns what is set.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using WelnoTix.Imaging;
using System.Windows.Media;
using System.Xml.Serialization;
using WelnoTix.AssetManager;
using WelnoTix.Base;

namespace Amazifier
{
    public class UndoData
    {
        /// <summary>
        /// ActionName is also the key UndoDataToIconConverter uses to pick the step's icon, so
        /// renaming a step changes which icon it gets.
        /// </summary>
        private string s_ActionName;
        private ActionType m_Action;
        private Point m_StartingPoint;
        private double d_Width;
        private double d_Height;
        /// <summary>
        /// FileName and DrawingSurfaceFileName hold paths of saved files; nothing here opens,
        /// writes or deletes them.
        /// </summary>
        private string s_FileName;
        private string s_DrawingSurfaceFileName;
        private string s_Description;
        /// <summary>
        /// Stored as given; this class does not compute the size from FileName.
        /// </summary>
        private long i_UndoFileSize;
        /// <summary>
        /// Tag accepts any object and returns it unchanged, so callers must agree on its type.
        /// </summary>
        private object m_Tag;

        public string ActionName
        {
            get { return s_ActionName; }
            set { s_ActionName = value; }
        }

        /// <summary>
        /// Action is internal, so code outside this assembly cannot see it, and neither can
        /// XmlSerializer, which handles only public members.
        /// </summary>
        internal ActionType Action
        {
            get { return m_Action; }
            set { m_Action = value; }
        }

        public string FileName
        {
            get { return s_FileName; }
            set { s_FileName = value; }
        }
        public string DrawingSurfaceFileName
        {
            get { return s_DrawingSurfaceFileName; }
            set { s_DrawingSurfaceFileName = value; }
        }
        public string Description
        {
            get { return s_Description; }
            set { s_Description = value; }
        }
        public long UndoFileSize
        {
            get { return i_UndoFileSize; }
            set { i_UndoFileSize = value; }
        }
        public Point StartingPoint
        {
            get { return m_StartingPoint; }
            set { m_StartingPoint = value; }
        }
        public double Width
        {
            get { return d_Width; }
            set { d_Width = value; }
        }
        public double Height
        {
            get { return d_Height; }
            set { d_Height = value; }
        }

        /// <summary>
        /// The list is created with the object and has no setter, so PixUndoList is never null and
        /// an empty list means no element records.
        /// </summary>
        List<PixElementUndo> m_PixUndoList = new List<PixElementUndo>();
        public List<PixElementUndo> PixUndoList
        {
            get { return m_PixUndoList; }
        }

        public object Tag
        {
            get { return m_Tag; }
            set { m_Tag = value; }
        }

        /// <summary>
        /// Appends in call order without checking for null or duplicates; this is the same list
        /// that PixUndoList returns.
        /// </summary>
        public void AddPixElementUndo(PixElementUndo pud)
        {
            m_PixUndoList.Add(pud);
        }

    }

    public class PixElementUndo
    {
        private PixElementActionType m_peActionType;
        private PixAssetType m_AssetType;
        private string s_AssetID;
        private string s_AssetGroupName;
        private double d_Width;
        private double d_Height;
        private Point m_StartingPoint;
        private double d_RotationAngle;
        private bool b_FlipHorizontal;
        private bool b_FlipVertical;
        private int i_ZOrder;
        private string s_ElementId;
        private double d_ShadowDepth;

        // for hsbs
        double d_Hue;
        /// <summary>
        /// Hue, Saturation and Brightness are separate doubles with no range enforced here.
        /// </summary>
        double d_Saturation;
        double d_Brightness;

        // for text objects
        string s_FontName;
        /// <summary>
        /// FontColor keeps the Brush reference it is given, so a later change to a brush that isn't
        /// frozen also shows through this record.
        /// </summary>
        Brush m_FontColor;
        bool b_IsBold;
        bool b_IsItalic;
        bool b_IsUnderlined;
        /// <summary>
        /// Transparency, like the color values above, is stored without clamping.
        /// </summary>
        double d_Transparency;
        /// <summary>
        /// CommitUndoData is only stored here; no logic in this file reads it.
        /// </summary>
        bool b_CommitUndoData;

        /// <summary>
        /// Internal like UndoData.Action, so it is hidden outside the assembly and from
        /// XmlSerializer.
        /// </summary>
        internal PixElementActionType PeActionType
        {
            get { return m_peActionType; }
            set { m_peActionType = value; }
        }

        public PixAssetType AssetType
        {
            get { return m_AssetType; }
            set { m_AssetType = value; }
        }

        public string AssetID
        {
            get { return s_AssetID; }
            set { s_AssetID = value; }
        }

        public string AssetGroupName
        {
            get { return s_AssetGroupName; }
            set { s_AssetGroupName = value; }
        }

        public string ElementId
        {
            get { return s_ElementId; }
            set { s_ElementId = value; }
        }

        public Point StartingPoint
        {
            get { return m_StartingPoint; }
            set { m_StartingPoint = value; }
        }

        public double Width
        {
            get { return d_Width; }
            set { d_Width = value; }
        }

        public double Height
        {
            get { return d_Height; }
            set { d_Height = value; }
        }

        public double RotationAngle
        {
            get { return d_RotationAngle; }
            set { d_RotationAngle = value; }
        }

        public bool FlipHorizontal
        {
            get { return b_FlipHorizontal; }
            set { b_FlipHorizontal = value; }
        }

        public bool FlipVertical
        {
            get { return b_FlipVertical; }
            set { b_FlipVertical = value; }
        }

        public int ZOrder
        {
            get { return i_ZOrder; }
            set { i_ZOrder = value; }
        }

        public double ShadowDepth
        {
            get { return d_ShadowDepth; }
            set { d_ShadowDepth = value; }
        }

        public double Hue
        {
            get { return d_Hue; }
            set { d_Hue = value; }
        }

        public double Saturation
        {
            get { return d_Saturation; }
            set { d_Saturation = value; }
        }

        public double Brightness
        {
            get { return d_Brightness; }
            set { d_Brightness = value; }
        }

        // for text objects
        public string FontName
        {
            get { return s_FontName; }
            set { s_FontName = value; }
        }

        public Brush FontColor
        {
            get { return m_FontColor; }
            set { m_FontColor = value; }
        }

        public bool IsBold
        {
            get { return b_IsBold; }
            set { b_IsBold = value; }
        }

        public bool IsItalic
        {
            get { return b_IsItalic; }
            set { b_IsItalic = value; }
        }

        public bool IsUnderlined
        {
            get { return b_IsUnderlined; }
            set { b_IsUnderlined = value; }
        }

        public double Transparency
        {
            get { return d_Transparency; }
            set { d_Transparency = value; }
        }

        public bool CommitUndoData
        {
            get { return b_CommitUndoData; }
            set { b_CommitUndoData = value; }
        }

    }
}
