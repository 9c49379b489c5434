using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;

using CoreX.Json;

public class PersistenceAdminSheets : PersistenceHandlerBase
{
	static System.Action<object> _resultOK;
	static System.Action<object> _failed;

	public PersistenceAdminSheets()
	{
		SetCapabilities( true, false, false );
	}

	public override void Fetch( System.Action<object> resultOK, System.Action<object> failed, bool allowCache=true )
	{
#if !MOBILE_INPUT
		CloudConnectorCore.processedResponseCallback.RemoveListener( ParseData );
		CloudConnectorCore.processedResponseCallback.AddListener( ParseData );
		
		_resultOK = resultOK;
		_failed = failed;

		CloudConnectorCore.GetAllTables(fromserver:true);
#endif
	}

#if !MOBILE_INPUT
	public static void ParseData( CloudConnectorCore.QueryType query, List<string> objTypeNames, List<string> jsonData )
	{
		if ( query == CloudConnectorCore.QueryType.getAllTables )
		{
			ChannelGroupData group = null;
			bool addToFavs = false;
			ChannelData ch = null;

			for (int i = 0; i < objTypeNames.Count; i++) 
			{
				if (objTypeNames[i].Contains ("*")) 
				{
					string brand = string.Empty;
					string store = string.Empty;
					string cgname = objTypeNames [i];
					string color = string.Empty;

					cgname = cgname.Replace ("*", string.Empty);
					string temp = jsonData [i];
					temp = temp.Replace ("[", string.Empty);
					temp = temp.Replace ("]", string.Empty);
					var data = (Hashtable)SimpleJson.JsonDecode (temp);
					if (data.ContainsKey ("Title")) {
						cgname = data ["Title"].ToString ();
					}
					if (data.ContainsKey ("Brand")) {
						brand = data ["Brand"].ToString ();
					}
					if (data.ContainsKey ("Store")) {
						store = data ["Store"].ToString ();
					}
					if (data.ContainsKey ("Color")) {
						color = data ["Color"].ToString ();
					}
					ChannelGroupData cgd = new ChannelGroupData ();
					cgd.title = cgname;
					cgd.stores = store;
					cgd.brands = brand;
					cgd.color = color;

					if (!objTypeNames [i].Contains ("~")) {
						addToFavs = false; //don't auto add
						DataApi360.channelgroups.Add (cgd);
					} else {
						addToFavs = true;
					}
					group = cgd;
					continue;
				}
				else 
				{
					if ( group == null )
					{
						if ( _failed != null )
							_failed( "Expected channel group" );
						return;
					}

					if (objTypeNames[i].Contains("~") || addToFavs)
					{
						continue;
					}

					// satisfy the constraint of JsonConvert.DeserializeObject requires a container
					string json = "{\"tableData\":" + jsonData[i] + "}";
					try
					{
						AdminSheetData data = JsonConvert.DeserializeObject<AdminSheetData>(json);
						for (int j = 0; j < data.tableData.Count; j++)
						{
							AdminTableData temp = data.tableData[j];
							if ( j == 0 || !string.IsNullOrEmpty( temp.CTitle ) )
							{
								ChannelData channel = new ChannelData ();
								channel.title = temp.CTitle;
								channel.isBrandChannel = !string.IsNullOrEmpty( temp.CBrandID );
								channel.brands = temp.CBrandID;
								channel.stores = temp.CStore;
								channel.icon = temp.CIcon;
								channel.action = temp.CAction;
								channel.actionLabel = temp.CActionLabel;
								channel.randomize = ( !string.IsNullOrEmpty( temp.CRandomize ) && temp.CRandomize.ToLower () == "true" );
								channel.allowad = ( !string.IsNullOrEmpty( temp.CAllowAds ) && temp.CAllowAds.ToLower () == "true" );

								if (!string.IsNullOrEmpty(temp.CBrandID)) {
									channel.adminNotes = "[" + temp.CBrandID;
								}
								if (!string.IsNullOrEmpty(temp.CStore)) {
									if (!string.IsNullOrEmpty(channel.adminNotes)) {
										channel.adminNotes += " | ";
									} else {
										channel.adminNotes += "[";
									}
									channel.adminNotes += "store: " + temp.CStore;
								}
								if (!string.IsNullOrEmpty(channel.adminNotes)) {
									channel.adminNotes += "]";
								}
								group.channels.Add (channel);

								ch = channel;
							}
							if ( ch == null )
							{
								if ( _failed != null )
									_failed( "Expected channel" );
								return;
							}

							ContentData c = new ContentData();
							c.title = temp.Title;
							c.url = temp.URL;
							c.quality = 720;
							c.type = ParseTypeTag( temp.Type );
							c.playerType = ParsePlayerTypeTag( temp.Player );

							ch.content.Add (c);
						}

						
					}
					catch (Exception)
					{
						if ( _failed != null )
							_failed( "Error in loading sheet content (" + group.title + "/" + i + ")" );
						return;
					}


				}
			}
		}

		if ( _resultOK != null )
			_resultOK( null );
	}
#endif

	static ContentData.ContentInfoType ParseTypeTag( string t )
	{
		t = t.ToLower();
		if ( t == "image" )
			return ContentData.ContentInfoType.Image;
		else if ( t == "image-360" )
			return ContentData.ContentInfoType.Image360;
		else if ( t == "audio" )
			return ContentData.ContentInfoType.MusicAudio;
		else if ( t == "musicvideo-2d" )
			return ContentData.ContentInfoType.MusicVideo2D;
		else if ( t == "video-2d" )
			return ContentData.ContentInfoType.Video2D;
		else if ( t == "video-360" )
			return ContentData.ContentInfoType.Video360;
		else if ( t == "vrad" )
			return ContentData.ContentInfoType.VRAd;

		return ContentData.ContentInfoType.Video360;
	}

	static ContentData.PlayerType ParsePlayerTypeTag(string t)
	{
		t = t.ToLower();
		if (t == "default")
			return ContentData.PlayerType.UseDefault;
		else if (t == "plane360")
			return ContentData.PlayerType.Plane360;
		else if (t == "cinema360")
			return ContentData.PlayerType.Cinema360;
		else if (t == "club360")
			return ContentData.PlayerType.Club360;
		else if (t == "emulated360")
			return ContentData.PlayerType.Emulate2dTo360;
		else if (t == "fullscreen")
			return ContentData.PlayerType.StaticFullscreen;
		else if (t == "360")
			return ContentData.PlayerType.Surround360;

		return ContentData.PlayerType.UseDefault;
	}
}

public class AdminSheetData
{
	public List<AdminTableData> tableData = new List<AdminTableData>();
}

public class AdminTableData
{
	public string CTitle;
	public string CBrandID;
	public string CStore;
	public string CIcon;
	public string CAction;
	public string CActionLabel;
	public string CRandomize;
	public string CAllowAds;
	public string CRequires;
	public string Title;
	public string URL;
	public string Type;
	public string Player;
	public string Action;
	public string ActionLabel;
}
