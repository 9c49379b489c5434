using UnityEngine;

/// <summary>
/// Default persistence handler. Every capability stays false until a subclass calls
/// SetCapabilities, and Fetch and Push fail at once by calling failed with null, so subclasses
/// override only the operations they support.
/// </summary>
public class PersistenceHandlerBase
{
	protected bool canFetch = false;
	protected bool canPush = false;
	protected bool canCache = false;

	public PersistenceHandlerBase ()
	{
	}

	protected void SetCapabilities( bool fetch, bool push, bool cache )
	{
		canFetch = fetch;
		canPush = push;
		canCache = cache;
	}

	public virtual void Fetch( System.Action<object> resultOK, System.Action<object> failed, bool allowCache = true ) { if (failed != null) failed(null); }
	public virtual void Push( System.Action<object> resultOK, System.Action<object> failed, bool cacheIfFailed = true ) { if (failed != null) failed(null); }
	public virtual void Cache() { }

	/// <summary>
	/// Returns false unless overridden, as PersistenceFavs does.
	/// </summary>
	public virtual bool HasCache() { return false; }

	public virtual bool CanFetch() { return canFetch; }
	public virtual bool CanPush() { return canPush; }
	public virtual bool CanCache() { return canCache; }
}
