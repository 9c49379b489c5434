/*
 * Loads channels from PlayFab title data. After authenticating, every key tagged "[sys]" is copied
 * into DataApi360.settings. Every key tagged "[channel]" or "[vrkix]" is parsed into a ChannelData
 * and added to a new group titled "Channels"; push and caching are not supported.
 */
using Newtonsoft.Json;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

// need to prevent class type resolution from matching another ChannelInfo type
using CCChannelInfo = ChannelInfo;

public class PersistenceLegacyChannels : PersistenceHandlerBase
{
	string playFabId;

	public PersistenceLegacyChannels()
	{
		SetCapabilities( true, false, false );
	}

	public override void Fetch( System.Action<object> resultOK, System.Action<object> failed, bool allowCache=true )
	{
		PlayFabHelper.Authenticate( 
			delegate(object result) { ClientGetTitleData( resultOK, failed ); },
			delegate(object error) { if ( failed != null ) failed(error); }
		);
	}

	void ClientGetTitleData( System.Action<object> resultOK, System.Action<object> failed )
	{
		var getTitleDataRequest = new GetTitleDataRequest();
		PlayFabClientAPI.GetTitleData( getTitleDataRequest,
			delegate( GetTitleDataResult result )
			{
				// The group is added to DataApi360.channelgroups before the keys are read, so it
				// exists even when no key yields a channel.
				ChannelGroupData cg = new ChannelGroupData();
				cg.title = "Channels";
				DataApi360.channelgroups.Add( cg );

				foreach ( var kvp in result.Data )
				{
					if ( !string.IsNullOrEmpty( kvp.Key ) )
					{
						if ( kvp.Key.Contains( "[sys]" ) )
						{
							// A "[sys]" key is not skipped after it is stored, so a key that also
							// contains a channel tag is parsed as a channel as well.
							DataApi360.settings[ kvp.Key ] = kvp.Value;
						}
						if ( kvp.Key.Contains( "[channel]" ) )
						{
							CCChannelInfo ci = CCChannelInfo.Parse( kvp.Value, false, false );
							if ( ci != null )
							{
								// Round-tripping through JSON converts the parsed ChannelInfo into
								// ChannelData, relying on the two types sharing field names.
								string exported = JsonConvert.SerializeObject( ci );
								ChannelData chd = JsonConvert.DeserializeObject<ChannelData>( exported );
								cg.channels.Add( chd );
							}
							continue;
						}
						string tag = "vrkix";
						if ( !string.IsNullOrEmpty( tag ) && kvp.Key.Contains( "[" + tag + "]" ) )
						{
							CCChannelInfo ci = CCChannelInfo.Parse( kvp.Value, false, true );
							if ( ci != null )
							{
								// Channels from this branch get the tag as their brands value, and
								// they are parsed with a different third Parse argument than plain
								// channel keys.
								ci.brands = tag;
								string exported = JsonConvert.SerializeObject( ci );
								ChannelData chd = JsonConvert.DeserializeObject<ChannelData>( exported );
								cg.channels.Add( chd );
							}
						}
					}
				}

				// mark the channel history as loaded
				PlayerPrefs.SetInt( "app.channelhistory", 1 );
				PlayerPrefs.Save();

				if ( resultOK != null ) resultOK(null);
			}, 
			delegate( PlayFabError error )
			{
				Debug.LogWarning( "Got error getting titleData: " + error.ErrorMessage );
				if ( failed != null ) failed(error);
			} 
		);
	}

}
