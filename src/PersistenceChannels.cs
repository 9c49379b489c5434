/*
 * Syncs all channel groups with one shared global document through App42Helper. Fetch imports the
 * first stored JSON document into DataApi360, and Push exports every group and overwrites that
 * document. Both report outcomes by calling resultOK or failed with null, so callers get no error
 * detail.
 */
using FullSerializer;
using System;
using UnityEngine;

public class PersistenceChannels : PersistenceHandlerBase
{
	public PersistenceChannels()
	{
		SetCapabilities( true, true, false );
	}

	public override void Fetch( System.Action<object> resultOK, System.Action<object> failed, bool allowCache=true )
	{
		App42Helper.FetchGlobalDoc( null,
			delegate( object ok ) {
				com.shephertz.app42.paas.sdk.csharp.storage.Storage storageObj = (com.shephertz.app42.paas.sdk.csharp.storage.Storage)ok;
				// Only the first document in the returned list is read; any others are ignored.
				string asJson = storageObj.GetJsonDocList()[0].GetJsonDoc();
				if ( DataApi360.ImportAllChannelGroups( asJson ) )
				{
					if ( resultOK != null ) resultOK( null );
				}
				else
				{
					if ( failed != null ) failed( null );
				}
			},
			delegate( object fail ) {
				if ( failed != null ) failed( null );
			}
		);
	}

	public override void Push( System.Action<object> resultOK, System.Action<object> failed, bool cacheIfFailed=true )
	{
		string exported = DataApi360.ExportAllChannelGroups();
		Debug.Log( exported );

		App42Helper.PushGlobalDoc( null, exported, 
			delegate(object ok) {
				if ( resultOK != null ) resultOK( null );
			},
			delegate(object fail) {
				if ( failed != null ) failed( null );
			}
		);
	}
}
