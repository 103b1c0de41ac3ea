/*
 * Exception type for photo-effect errors; each constructor forwards its arguments unchanged to the
 * matching WelnoTixException constructor.
 */
using System;
using WelnoTix.Base;

namespace WelnoTix.PhotoEffects
{
	public class PhotoEffectException:WelnoTixException
	{
		public PhotoEffectException():base()
		{
		}
		public PhotoEffectException(string msg):base(msg)
		{
		}
		public PhotoEffectException(string msg, Exception inner):base(msg, inner)
		{
		}
	}
}
