// Stand-in for the App42 cloud service: users and JSON documents kept as files in the work
// folder's App42/ sub-folder (users/<name>.json, <collection>/<docId>.json).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using com.shephertz.app42.paas.sdk.csharp.storage;
using com.shephertz.app42.paas.sdk.csharp.user;

namespace com.shephertz.app42.paas.sdk.csharp
{
    public interface App42CallBack
    {
        void OnSuccess(object response);
        void OnException(Exception ex);
    }

    public class App42Exception : Exception
    {
        public App42Exception(string message) : base(message) { }
    }

    public static class App42API
    {
        public static UserService BuildUserService() { return new UserService(); }
        public static StorageService BuildStorageService() { return new StorageService(); }
    }

    public class Query
    {
        internal string owner;
    }

    public static class QueryBuilder
    {
        /// Selects the documents owned by that user.
        public static Query SetLoggedInUser(string name) { return new Query { owner = name }; }
    }

    static class App42Files
    {
        internal static string Doc(string collection, string id)
        {
            return Path.Combine(Stubs.WorkFolder.Sub(Path.Combine("App42", collection)), id + ".json");
        }

        internal static void Answer(App42CallBack callback, Func<object> work)
        {
            object result;
            try
            {
                result = work();
            }
            catch (App42Exception ex)
            {
                callback.OnException(ex);
                return;
            }
            callback.OnSuccess(result);
        }
    }
}

namespace com.shephertz.app42.paas.sdk.csharp.user
{
    public class User
    {
        string sessionId;
        IList<Storage.JSONDocument> docs;

        internal User(IList<Storage.JSONDocument> docs)
        {
            sessionId = Guid.NewGuid().ToString();
            this.docs = docs;
        }

        public string GetSessionId() { return sessionId; }
        public IList<Storage.JSONDocument> GetJsonDocList() { return docs; }
    }

    public class UserService
    {
        class Record
        {
            public string email;
            public Dictionary<string, List<string>> docs = new Dictionary<string, List<string>>();
        }

        string queryCollection;
        Query query;
        Dictionary<string, object> attachDoc;
        string attachCollection;

        static string UserFile(string name)
        {
            return App42Files.Doc("users", name);
        }

        public void SetQuery(string collection, Query q)
        {
            queryCollection = collection;
            query = q;
        }

        public void AddJSONObject(string collection, Dictionary<string, object> doc)
        {
            attachCollection = collection;
            attachDoc = doc;
        }

        /// The user with the documents of the queried collection that the query selects.
        public void GetUser(string name, App42CallBack callback)
        {
            App42Files.Answer(callback, () =>
            {
                if (!File.Exists(UserFile(name)))
                {
                    throw new App42Exception("User by the name '" + name + "' does not exist.");
                }
                Record rec = JsonConvert.DeserializeObject<Record>(File.ReadAllText(UserFile(name)));
                List<Storage.JSONDocument> docs = new List<Storage.JSONDocument>();
                if (queryCollection != null && query.owner == name && rec.docs.TryGetValue(queryCollection, out List<string> ids))
                {
                    foreach (string id in ids)
                    {
                        docs.Add(new Storage.JSONDocument(queryCollection, id));
                    }
                }
                return new User(docs);
            });
        }

        /// Creates the user, with the document given to AddJSONObject before.
        public void CreateUser(string name, string pwd, string email, App42CallBack callback)
        {
            App42Files.Answer(callback, () =>
            {
                if (File.Exists(UserFile(name)))
                {
                    throw new App42Exception("User by the name '" + name + "' already exists.");
                }
                // The password is not stored in this stub, unlike App42, which keeps it to
                // authenticate the user.
                Record rec = new Record { email = email };
                List<Storage.JSONDocument> docs = new List<Storage.JSONDocument>();
                if (attachDoc != null)
                {
                    string id = Guid.NewGuid().ToString("N").Substring(0, 24);
                    File.WriteAllText(App42Files.Doc(attachCollection, id), JsonConvert.SerializeObject(attachDoc));
                    rec.docs[attachCollection] = new List<string> { id };
                    docs.Add(new Storage.JSONDocument(attachCollection, id));
                    attachDoc = null;
                }
                File.WriteAllText(UserFile(name), JsonConvert.SerializeObject(rec));
                return new User(docs);
            });
        }
    }
}

namespace com.shephertz.app42.paas.sdk.csharp.storage
{
    public class Storage
    {
        public class JSONDocument
        {
            string collection;
            public string docId;

            internal JSONDocument(string collection, string docId)
            {
                this.collection = collection;
                this.docId = docId;
            }

            public string GetJsonDoc() { return File.ReadAllText(App42Files.Doc(collection, docId)); }
        }

        IList<JSONDocument> docs;

        internal Storage(IList<JSONDocument> docs) { this.docs = docs; }

        public IList<JSONDocument> GetJsonDocList() { return docs; }
    }

    /// Documents are kept per collection; the database name is not part of their place.
    public class StorageService
    {
        static Storage Existing(string collection, string docId)
        {
            if (string.IsNullOrEmpty(docId) || !File.Exists(App42Files.Doc(collection, docId)))
            {
                throw new App42Exception("No document by the id '" + docId + "' in " + collection + ".");
            }
            return new Storage(new List<Storage.JSONDocument> { new Storage.JSONDocument(collection, docId) });
        }

        public void FindDocumentById(string dbName, string collectionName, string docId, App42CallBack callback)
        {
            App42Files.Answer(callback, () => Existing(collectionName, docId));
        }

        public void UpdateDocumentByDocId(string dbName, string collectionName, string docId, string json, App42CallBack callback)
        {
            App42Files.Answer(callback, () =>
            {
                Storage found = Existing(collectionName, docId);
                File.WriteAllText(App42Files.Doc(collectionName, docId), json);
                return found;
            });
        }
    }
}
