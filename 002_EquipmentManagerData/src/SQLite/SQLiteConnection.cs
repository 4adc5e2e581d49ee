using System;

#pragma warning disable 1591

namespace SQLite
{
	/// <summary>
	/// Flag values are combined with bitwise OR and must match the native SQLite open flags.
	/// </summary>
	[Flags]
	public enum SQLiteOpenFlags
	{
		ReadOnly = 1, ReadWrite = 2, Create = 4,
		NoMutex = 0x8000, FullMutex = 0x10000,
		SharedCache = 0x00020000, PrivateCache = 0x00040000,
		ProtectionComplete = 0x00100000,
		ProtectionCompleteUnlessOpen = 0x00200000,
		ProtectionCompleteUntilFirstUserAuthentication = 0x00300000,
		ProtectionNone = 0x00400000
	}
	[Flags]
	public enum CreateFlags
	{
		None = 0,
		ImplicitPK = 1,
		ImplicitIndex = 2,
		/// <summary>
		/// AllImplicit is ImplicitPK and ImplicitIndex combined (1 | 2 = 3).
		/// </summary>
		AllImplicit = 3, 
		
		AutoIncPK = 4
	}
}
#pragma warning restore 1591
