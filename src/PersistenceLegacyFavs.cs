/*
 * Loads favourites from PlayFab user data. After authenticating, entries stored under the keys
 * "[fav]0" to "[fav]100" are parsed in numeric order and replace DataApi360.favs. Push and caching
 * are not supported.
 */
using Newtonsoft.Json;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;


// need to prevent class type resolution from matching another ChannelInfo type
using CCChannelInfo = ChannelInfo;

public class PersistenceLegacyFavs : PersistenceHandlerBase
{
	public PersistenceLegacyFavs()
	{
		SetCapabilities( true, false, false );
	}

	public override void Fetch( System.Action<object> resultOK, System.Action<object> failed, bool allowCache=true )
	{
		PlayFabHelper.Authenticate( 
			delegate(object result) { GetFavsData( resultOK, failed ); },
			delegate(object error) { if ( failed != null ) failed(error); }
		);
	}

	void GetFavsData( System.Action<object> resultOK, System.Action<object> failed )
	{
		var getDataRequest = new GetUserDataRequest();
		PlayFabClientAPI.GetUserData( getDataRequest,
			delegate( GetUserDataResult result )
			{
				// If the user data has no keys, this body never runs and the existing favs are
				// left untouched.
				foreach ( var key in result.Data.Keys )
				{
					int maxFavs = 100;
					DataApi360.favs.Clear();
					// The bound is inclusive, so 101 slots are checked; gaps in the numbering are
					// skipped rather than ending the scan.
					for ( int i = 0; i <= maxFavs; i++ )
					{
						if ( result.Data.ContainsKey( "[fav]" + i ) )
						{
							string fav = result.Data[ "[fav]" + i ].Value;
							if ( !string.IsNullOrEmpty( fav ) )
							{
								// Empty values and entries that ChannelInfo.Parse rejects are
								// dropped without reporting failure.
								CCChannelInfo ci = CCChannelInfo.Parse( fav, true, false );
								if ( ci == null )
									continue;

								string exported = JsonConvert.SerializeObject( ci );
								ChannelData chd = JsonConvert.DeserializeObject<ChannelData>( exported );

								DataApi360.favs.Add( chd );
							}
						}
					}

				}

				if ( resultOK != null ) resultOK(null);
			}, 
			delegate( PlayFabError error )
			{
				if ( failed != null ) failed(error);
			} 
		);
	}
}
