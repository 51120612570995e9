/*
 * Saves objects as JSON text, and raw bytes, as files and reads them back, reporting a missing
 * file or an IO failure as a StorageResponse instead of an exception. The location chooses the
 * folder: Application means the read-only streaming assets, and any other value means the
 * persistent data folder. Read and Write convert between object and text, then hand the file work
 * to ReadFile and WriteFile, which share the path building and the error mapping. A nested
 * contract resolver shapes how objects are created and filled when they are read.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace Source.Core.StorageServices
{
    /// <summary>
    /// Keeps files under Application.persistentDataPath (and reads the shipped ones under
    /// Application.streamingAssetsPath). Objects are stored as JSON of their public properties and fields;
    /// like a binary formatter, reading them back runs no constructor of a type that has no public
    /// parameterless one (the settings classes build services in theirs).
    /// </summary>
    public sealed class StorageService : IStorageService
    {
        /// <summary>
        /// Read and Write share it, so both sides use one contract resolver, and each type's
        /// contract is built once for that single static instance.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new StoredObjectContractResolver()
        };

        public StorageResponse Read<T>(out T data, LocationDirectory location, string fileName)
        {
            // Assigned first, so the out value is default(T) on every failing return, including a
            // JSON error thrown partway through.
            data = default(T);

            string text;
            StorageResponse response = ReadFile(location, fileName, File.ReadAllText, out text);
            // NotFound and Failed pass through unchanged, so a caller can tell a missing file,
            // whose message is the full path, from an unreadable one.
            if (response.Code != StatusCode.OK)
            {
                return response;
            }

            try
            {
                // Malformed or mismatched JSON throws a JsonException subtype, which becomes
                // Failed, and data keeps its default; a file holding just null yields OK with null
                // data.
                data = JsonConvert.DeserializeObject<T>(text, JsonSettings);
                return new StorageResponse(StatusCode.OK, null);
            }
            catch (JsonException e)
            {
                return new StorageResponse(StatusCode.Failed, e.Message);
            }
        }

        public StorageResponse Write<T>(T data, LocationDirectory location, string fileName)
        {
            string text;
            try
            {
                // Serializing before any file access means an object that fails to convert never
                // touches the file.
                text = JsonConvert.SerializeObject(data, JsonSettings);
            }
            catch (JsonException e)
            {
                return new StorageResponse(StatusCode.Failed, e.Message);
            }

            return WriteFile(location, fileName, path => File.WriteAllText(path, text));
        }

        public StorageResponse ReadBytes(out byte[] data, LocationDirectory location, string fileName)
        {
            return ReadFile(location, fileName, File.ReadAllBytes, out data);
        }

        public StorageResponse WriteBytes(byte[] data, LocationDirectory location, string fileName)
        {
            return WriteFile(location, fileName, path => File.WriteAllBytes(path, data));
        }

        private static string GetPath(LocationDirectory location, string fileName)
        {
            // Application maps to the streaming assets folder; every other location value maps to
            // the persistent data folder.
            string directory = location == LocationDirectory.Application
                ? Application.streamingAssetsPath
                : Application.persistentDataPath;

            // fileName may hold subfolders, e.g. "saves/slot1.json" under persistent data;
            // WriteFile creates the missing folders.
            return Path.Combine(directory, fileName);
        }

        private static StorageResponse ReadFile<TContent>(LocationDirectory location, string fileName, Func<string, TContent> read, out TContent content)
        {
            content = default(TContent);
            string path = GetPath(location, fileName);

            // Checked up front, so a missing file reports NotFound with the full path as its
            // message rather than an exception.
            if (!File.Exists(path))
            {
                return new StorageResponse(StatusCode.NotFound, path);
            }

            try
            {
                // Only IO and access errors become Failed; any other exception from the read
                // delegate reaches the caller.
                content = read(path);
                return new StorageResponse(StatusCode.OK, null);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return new StorageResponse(StatusCode.Failed, e.Message);
            }
        }

        private static StorageResponse WriteFile(LocationDirectory location, string fileName, Action<string> write)
        {
            // Refused before any path is built, so no write is ever attempted under streaming
            // assets.
            if (location == LocationDirectory.Application)
            {
                return new StorageResponse(StatusCode.Failed, "The application's files are read only");
            }

            string path = GetPath(location, fileName);

            try
            {
                // Creates each missing folder on the way to the file and does nothing for ones
                // that exist, so nested names work on the first write.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                write(path);
                return new StorageResponse(StatusCode.OK, null);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return new StorageResponse(StatusCode.Failed, e.Message);
            }
        }

        /// <summary>
        /// Creates stored objects of classes that have no public parameterless constructor without running one, and
        /// sets the properties it wrote through their setters, public or not.
        /// </summary>
        private sealed class StoredObjectContractResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                // Besides the base rule, a setter of any access level makes a property settable on
                // reading; a property with no setter at all stays unset.
                property.Writable |= member is PropertyInfo info && info.GetSetMethod(true) != null;
                return property;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);

                // GetConstructor with no types finds only a public parameterless constructor;
                // structs and abstract classes keep the base contract.
                if (objectType.IsClass && !objectType.IsAbstract && objectType.GetConstructor(Type.EmptyTypes) == null)
                {
                    // The instance starts with all fields zero or null, with no constructor or
                    // field initializer run; only the members present in the JSON are then set.
                    contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                    // Marked public so the serializer uses this creator whatever its
                    // constructor-handling setting is.
                    contract.DefaultCreatorNonPublic = false;
                }

                return contract;
            }
        }
    }
}
