/*
 * Declares two empty marker attributes; neither holds data nor checks values.
 */
using System;

namespace EquipmentManager.Data.Models
{
	// Local Attributes/validation tags
	public class FutureDateAttribute : Attribute { }
	public class PastDateAttribute : Attribute { }
}
