// Member of ICdb that the results import (010 SystemCdb) calls and the first commit lacks: written from the caller.
namespace BrareRio.DB
{
public abstract partial class ICdb
{
	/// <summary>
	/// Record format version of the database. Defaults to -1 for implementations that keep none,
	/// like getIndex and getUpdateNo.
	/// </summary>
	public virtual int getVersion()
	{
		return -1;
	}
}
}
