using System;

namespace WelnoTix.PhotoEffects
{
	/// <summary>
	/// Describes an effect property for the settings panel. The constructor arguments are, in
	/// order: sequence number, minimum, maximum, default, display options, display name and help
	/// note.
	/// </summary>
	public class EffectParameterAttribute:Attribute
	{
		/// <summary>
		/// Every shown parameter passes 0 here, so the panel order does not depend on this value.
		/// </summary>
		int i_SeqNo;
		/// <summary>
		/// These bounds are only metadata for the panel. Each property setter does its own range
		/// check.
		/// </summary>
		double d_MinValue;
		double d_MaxValue;
		double d_DefaultValue;
		EffectParameterDisplayOpts e_DisplayOpts;
		string s_HelpNote;
		string s_DisplayName;
		/// <summary>
		/// Gets or sets the sequence number at which this parameter appears in the 
		/// property browser grid.
		/// </summary>
		public int SeqNo
		{
			get
			{
				return i_SeqNo;
			}
			set
			{
				i_SeqNo = value;
			}
		}
		/// <summary>
		/// Gets or sets the minimum allowed value for this parameter
		/// </summary>
		public double MinValue
		{
			get
			{
				return d_MinValue;
			}
			set
			{
				d_MinValue = value;
			}
		}
		/// <summary>
		/// Gets or sets the maximum allowed value for this parameter
		/// </summary>
		public double MaxValue
		{
			get
			{
				return d_MaxValue;
			}
			set
			{
				d_MaxValue = value;
			}
		}
		/// <summary>
		/// Gets or sets the default value for this parameter
		/// </summary>
		public double DefaultValue
		{
			get
			{
				return d_DefaultValue;
			}
			set
			{
				d_DefaultValue = value;
			}
		}
		/// <summary>
		/// Gets or sets how the underlying effect should display this parameter in 
		/// its UI.
		/// </summary>
		public EffectParameterDisplayOpts DisplayOpts
		{
			get
			{
				return e_DisplayOpts;
			}
			set
			{
				e_DisplayOpts = value;
			}
		}

		/// <summary>
		/// Gets or sets the help note to attach to this effect parameter.
		/// </summary>
		public string HelpNote
		{
			get
			{
				return s_HelpNote;
			}
			set
			{
				s_HelpNote = value;
			}
		}
		/// <summary>
		/// Gets or sets the Display name to attach to this effect parameter.
		/// </summary>
		public string DisplayName
		{
			get
			{
				return s_DisplayName;
			}
			set
			{
				s_DisplayName = value;
			}
		}
		public EffectParameterAttribute(int iSeqNo, double dMinValue,double dMaxValue, double dDefaultValue,
			EffectParameterDisplayOpts displayOpts, string dispName, string description)
		{
			this.i_SeqNo = iSeqNo;
			this.d_MinValue = dMinValue;
			this.d_MaxValue = dMaxValue;
			this.d_DefaultValue = dDefaultValue;
			this.e_DisplayOpts = displayOpts;
			this.s_DisplayName = dispName;
			// The last constructor argument is stored as the help note, not as a separate
			// description.
			this.s_HelpNote = description;
		}
	}
}
