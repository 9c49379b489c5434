/*
 * Signs the device into the App42 user service and reads or replaces JSON documents in the app's
 * storage database. LoginUser keeps the session and user in static fields, so once a login
 * succeeds every later call returns the cached user at once. FetchUserDoc and PushUserDoc always
 * go through LoginUser first and default to the user's own document id, which login fills in.
 * FetchGlobalDoc and PushGlobalDoc skip login, work on the "globalData" collection and default to
 * the channels document. Every result or error is handed straight to the caller's callbacks, and
 * each callback may be null.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using com.shephertz.app42.paas.sdk.csharp;
using com.shephertz.app42.paas.sdk.csharp.user;
using com.shephertz.app42.paas.sdk.csharp.storage;

public class App42Helper  {
    /// <summary>
    /// Non-empty once a login has succeeded; LoginUser checks only this field to decide whether to
    /// go to the server, and it is cleared again when user creation fails.
    /// </summary>
    public static string _sessionID = string.Empty;
    public static User _user = null;

    // the 'doc' that stores all channels
    public static string CHANNELSDOCID = "585506bfe4b01fca03312c92";
    // the 'doc' that stores this users favs
    public static string USERFAVSDOCID = string.Empty;
    // our DB name
    public static string DBNAME = "APPDATA";    

    /// <summary>
    /// Resolves with the cached user, or else looks up the device's user. If that lookup fails for
    /// any reason, it creates the user. failed is called only when creation also fails.
    /// </summary>
    public static void LoginUser(Action<object> succeeded, Action<object> failed)
    {
        if (!string.IsNullOrEmpty(_sessionID))
        {
            if (succeeded != null)
            {
                succeeded(_user);
            }
        }
        else
        {

            // The device id doubles as the user name, so the same device always maps to the same
            // App42 user.
            string userName = DataApi360.GetUniqueUserId();
            string pwd = "USER_PASSWORD_PLACEHOLDER";
            string emailId = userName + "@users.example";

            UserService userService = App42API.BuildUserService();
            // Asking for the 'userData' JSON documents along with the user is what lets the
            // success path read a document id from the returned user.
            Query q = QueryBuilder.SetLoggedInUser(userName);
            userService.SetQuery("userData", q);
            userService.GetUser(userName, new CloudResponse(response =>
            {
                User u = (User)response;
                _sessionID = u.GetSessionId();
                _user = u;

                // Only the first attached document is used; any further ones are ignored.
                if (_user.GetJsonDocList().Count > 0)
                {
                    USERFAVSDOCID = _user.GetJsonDocList()[0].docId;
                }
                if (succeeded != null)
                {
                    succeeded(_user);
                }
            },
            error =>
            {
                // A placeholder document {"empty": true} is attached to the service for 'userData'
                // before CreateUser runs. The success path below then reads the created user's
                // document list the same way as the lookup path.
                Dictionary<string, object> jsonDoc = new Dictionary<string, object>();
                jsonDoc.Add("empty", true);
                userService.AddJSONObject("userData", jsonDoc);//Add JSON doc to DB

                // hm we need to create this user?
                userService.CreateUser(userName, pwd, emailId, new CloudResponse(
                    response2 =>
                    {
                        User u2 = (User)response2;
                        _sessionID = u2.GetSessionId();
                        _user = u2;

                        if (_user.GetJsonDocList().Count > 0)
                        {
                            USERFAVSDOCID = _user.GetJsonDocList()[0].docId;
                        }

                        if (succeeded != null)
                        {
                            succeeded(_user);
                        }
                    },
                    error2 =>
                    {
                        // A failed creation resets all three fields, so the next call starts a
                        // fresh lookup instead of reusing partly set state.
                        _sessionID = string.Empty;
                        _user = null;
                        USERFAVSDOCID = string.Empty;

                        if (failed != null)
                        {
                            failed(error2);
                        }
                    }
                    
                ));
            }));
        }
    }

    public static void FetchUserDoc(string docID, Action<object> succeeded, Action<object> failed)
    {
        // Login runs on every call, but with an existing session it calls back at once, so the
        // fetch costs only the storage request.
        LoginUser(
            ok =>
            {
                StorageService st = App42API.BuildStorageService();
                // The default is read inside the login callback so that a first call can use the
                // document id login has just filled in.
                if (string.IsNullOrEmpty(docID))
                {
                    docID = USERFAVSDOCID;
                }
                // The storage response object is passed on to succeeded as is.
                st.FindDocumentById(DBNAME, "userData", docID, new CloudResponse(response =>
                {
                    if (succeeded != null)
                    {
                        succeeded(response);
                    }
                },
                    error => {
                        if (failed != null)
                        {
                            failed(error);
                        }
                    }
                ));
            },
            loginfailed => 
            {
                Debug.LogWarning("Login failed...");
                if (failed != null)
                {
                    failed(loginfailed);
                }
            }
        );
    }
    
    /// <summary>
    /// Same flow as FetchUserDoc, but it writes json to the document with UpdateDocumentByDocId. A
    /// login failure is logged and passed to failed without touching storage.
    /// </summary>
    public static void PushUserDoc(string docID, string json, Action<object> succeeded, Action<object> failed)
    {
        LoginUser(
            ok =>
            {
                StorageService st = App42API.BuildStorageService();
                if (string.IsNullOrEmpty(docID))
                {
                    docID = USERFAVSDOCID;
                }
                st.UpdateDocumentByDocId(DBNAME, "userData", docID, json, new CloudResponse(response =>
                {
                    if (succeeded != null)
                    {
                        succeeded(response);
                    }
                },
                    error => {
                        if (failed != null)
                        {
                            failed(error);
                        }
                    }
                ));
            },
            loginfailed => 
            {
                Debug.LogWarning("Login failed...");
                if (failed != null)
                {
                    failed(loginfailed);
                }
            }
        );
    }

    /// <summary>
    /// With a null or empty docID the channels document in 'globalData' is read.
    /// </summary>
    public static void FetchGlobalDoc(string docID, Action<object> succeeded, Action<object> failed)
    {
        //login should be aleady done
        StorageService st = App42API.BuildStorageService();
        if (string.IsNullOrEmpty(docID))
        {
            docID = CHANNELSDOCID;
        }
        st.FindDocumentById(DBNAME, "globalData", docID, new CloudResponse(response =>
        {
            if (succeeded != null)
            {
                succeeded(response);
            }
        },
        error => {
            if (failed != null)
            {
                failed(error);
            }
        }
        ));
    }

    /// <summary>
    /// Counterpart of FetchGlobalDoc for writes: json goes to the given 'globalData' document,
    /// defaulting to the channels document.
    /// </summary>
    public static void PushGlobalDoc(string docID, string json, Action<object> succeeded, Action<object> failed)
    {
        //login should be aleady done
        StorageService st = App42API.BuildStorageService();
        if (string.IsNullOrEmpty(docID))
        {
            docID = CHANNELSDOCID;
        }
        st.UpdateDocumentByDocId(DBNAME, "globalData", docID, json, new CloudResponse(response =>
        {
            if (succeeded != null)
            {
                succeeded(response);
            }
        },
        error => {
            if (failed != null)
            {
                failed(error);
            }
        }
        ));
    }
}
