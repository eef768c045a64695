using System.Collections;
using System.Collections.Generic;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.PartRecord;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily
{
	/// <summary>
	/// Comparer class that compares by SizeKey, ignoring case.
	/// </summary>
	public class PartRecordsSorter : IComparer<JSONPartRecord>
	{
		/// <summary>
		/// SizeKey pads each nominal value to a fixed width, so a case-insensitive string compare
		/// orders sizes numerically.
		/// </summary>
		int IComparer<JSONPartRecord>.Compare(JSONPartRecord x, JSONPartRecord y)
		{
			CaseInsensitiveComparer cic = new CaseInsensitiveComparer();
			return cic.Compare(x.SizeKey, y.SizeKey);
		}		
	}
}
