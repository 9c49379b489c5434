/*
 * Logs into PlayFab once per session, using the device's unique identifier as a custom ID. The
 * resulting PlayFab ID is shared through a static field.
 */
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

public class PlayFabHelper
{
	public static string playFabId;

	public PlayFabHelper ()
	{
	}

	public static void Authenticate( System.Action<object> resultOK, System.Action<object> failed ) 
	{
		if ( PlayFabClientAPI.IsClientLoggedIn() )
		{
			// When the client is already logged in, resultOK receives null instead of a
			// LoginResult.
			if ( resultOK != null ) 
				resultOK(null);

			return;
		}

		string serverId = "YOUR_PLAYFAB_TITLE_ID";
		PlayFabSettings.TitleId = serverId;

		// CreateAccount makes the first login from a new device create its account instead of
		// failing.
		LoginWithCustomIDRequest request = new LoginWithCustomIDRequest
		{
			TitleId = serverId,
			CreateAccount = true,
			CustomId = SystemInfo.deviceUniqueIdentifier
		};
		PlayFabClientAPI.LoginWithCustomID( request, 
			delegate( LoginResult result )  
			{ 
				playFabId = result.PlayFabId;
				if ( resultOK != null ) 
					resultOK( result );
			}, 
			delegate( PlayFabError error )  
			{ 
				Debug.LogWarning("Error logging in player with custom ID: " + error.ErrorMessage);
				playFabId = null;
				if ( failed != null ) 
					failed( error );
			}
		);
	}
}
