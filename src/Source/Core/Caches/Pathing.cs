/*
 * Reads and writes values deep inside JSON model objects by dotted paths such as
 * "profile.items(5).count", using reflection on public properties that carry a JsonProperty
 * attribute. Each segment is resolved against a per-type table that maps JSON names to properties.
 * GetTable builds and caches these tables, and InitializePathCache builds them ahead of time,
 * recursively, so later lookups skip the runtime-build warning. A segment of the form name(id)
 * selects the element of an array property whose "id" value equals id, and writes can append a new
 * element when none matches. Reads that can't resolve a segment return default(T).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using SBM.Logging;
using Debug = UnityEngine.Debug;
using Object = System.Object;

namespace Source.Core.Caches
{
    public sealed class Pathing
    {
        /// <summary>
        /// Single-segment path used to read and write each array element's "id" property.
        /// </summary>
        private static readonly string[] IDPath = new string[] { "id" };
        /// <summary>
        /// Maps each type to its table of JSON name to property; a type's entry is added before its
        /// properties are scanned.
        /// </summary>
        private Dictionary<Type, Dictionary<string, PropertyInfo>> _cachedTypes;
        private ISBMLog _logger;

        public Pathing(ISBMLog logger)
        {
            _logger = logger;
            _cachedTypes = new Dictionary<Type, Dictionary<string, PropertyInfo>>();
        }
        
        /// <summary>
        /// Builds the table for the type and, recursively, for each non-primitive, non-enum,
        /// non-string type of its JSON-mapped properties (arrays by element type), so lookups on
        /// these types find a cached table.
        /// </summary>
        public void InitializePathCache(Type type)
        {
            GetTable(type, true);
        }
        
        /// <summary>
        /// Splits on '.', so "profile.items(5).count" becomes the segments profile, items(5) and
        /// count.
        /// </summary>
        public T GetValue<T>(Object instance, string path)
        {
            return GetValue<T>(instance, path.Split('.'));
        }

        public T GetValue<T>(Object instance, string[] path)
        {
            return GetToken<T>(instance, path, 0);
        }

        public void SetValue<T>(Object instance, string path, T value)
        {
            SetValue(instance, path.Split('.'), value);
        }

        public void SetValue<T>(Object instance, string[] path, T value)
        {
            SetToken(instance, path, 0, value);
        }

        /// <summary>
        /// Parses the path into tokens without touching any object, one token per dotted segment in
        /// the same order.
        /// </summary>
        public PathToken[] Pathify(string path)
        {
            return Pathify(path.Split('.'));
        }

        public PathToken[] Pathify(string[] path)
        {
            PathToken[] tokens = new PathToken[path.Length];

            for (int i = 0; i < path.Length; i++)
            {
                tokens[i] = PathifyToken(path[i]);
            }

            return tokens;
        }

        /// <summary>
        /// For "items(5)" this gives IsArray true, Identifier "items" and Id 5; a plain segment
        /// only sets Identifier and leaves IsArray and Id as created.
        /// </summary>
        public PathToken PathifyToken(string token)
        {
            PathToken pathToken = new PathToken();

            if (IsArrayToken(token))
            {
                pathToken.IsArray = true;
                ParseArrayToken(token, out pathToken.Identifier, out pathToken.Id);
            }
            else
            {
                pathToken.Identifier = token;
            }

            return pathToken;
        }

        /// <summary>
        /// Resolves one segment per call and recurses with index+1 on the value it found; the
        /// recursion ends at the last segment, which must be a non-array property whose value is
        /// cast to T, so a boxed value type must match T exactly (an int property can't be read as
        /// long).
        /// </summary>
        private T GetToken<T>(Object instance, string[] path, int index)
        {
            if (instance != null && path != null)
            {
                string token = path[index];

                if (IsArrayToken(token))
                {
                    string arrayToken;
                    int id;

                    ParseArrayToken(token, out arrayToken, out id);

                    // Passes false, so a missing element is not created and the read ends with
                    // default(T).
                    Object arrayElement = GetArrayElementByID(instance, arrayToken, id, false);

                    if (arrayElement != null)
                    {
                        return GetToken<T>(arrayElement, path, index + 1);
                    }
                }
                else
                {
                    Dictionary<string, PropertyInfo> lut = GetTable(instance.GetType());

                    if (lut.ContainsKey(token))
                    {
                        PropertyInfo property = lut[token];
                        // Array properties can only be addressed with the name(id) form; a bare
                        // name that points at an array is logged as an error.
                        bool isArray = property.PropertyType.IsArray;

                        if (!isArray)
                        {
                            if (index == path.Length - 1)
                            {
                                return (T) property.GetValue(instance);
                            }
                            else
                            {
                                return GetToken<T>(property.GetValue(instance), path, index + 1);
                            }
                        }
                        else
                        {
                            _logger.LogError(
                                "Could not parse token [" + token + "] because it wasn't expected to be an array but was: " +
                                property.PropertyType);
                        }
                    }
                    else
                    {
                        _logger.LogError("Could not parse path [" + token + "] in " + instance.GetType());
                    }
                }
            }
            else
            {
                _logger.LogError("Could not parse path [" + path + "] in " + instance);
            }

            return default(T);
        }

        /// <summary>
        /// Mirrors GetToken, but array segments create missing elements, and the final segment
        /// assigns the value with a conversion chosen by the property type.
        /// </summary>
        private void SetToken<T>(Object instance, string[] path, int index, T value)
        {
            if (instance != null && path != null)
            {
                string token = path[index];

                if (IsArrayToken(token))
                {
                    string arrayToken;
                    int id;

                    ParseArrayToken(token, out arrayToken, out id);

                    // Passing true appends a new element with this id when none matches, so
                    // writing "items(9).count" on a model without id 9 first adds that element.
                    Object arrayElement = GetArrayElementByID(instance, arrayToken, id, true);

                    SetToken(arrayElement, path, index + 1, value);
                }
                else
                {
                    Dictionary<string, PropertyInfo> lut = GetTable(instance.GetType());

                    if (lut.ContainsKey(token))
                    {
                        PropertyInfo property = lut[token];
                        bool isArray = property.PropertyType.IsArray;

                        if (!isArray)
                        {
                            if (index == path.Length - 1)
                            {
                                // Convert.ToInt32 and Convert.ToBoolean let, for example, a long 3
                                // or the string "true" be stored in int or bool properties, which
                                // a direct SetValue would reject.
                                if (property.PropertyType == typeof(int))
                                {
                                    property.SetValue(instance, Convert.ToInt32(value), null);
                                }
                                else if (property.PropertyType == typeof(bool))
                                {
                                    property.SetValue(instance, Convert.ToBoolean(value), null);
                                }
                                else if (property.PropertyType.IsEnum)
                                {
                                    // Enum.ToObject turns an integral value into the enum, so 2
                                    // becomes the member whose value is 2; a non-integral value
                                    // makes it throw.
                                    property.SetValue(instance, Enum.ToObject(property.PropertyType, value), null);
                                }
                                else
                                {
                                    // Any other property takes the value as is, so T must already
                                    // be assignable to the property type.
                                    property.SetValue(instance, value, null);
                                }
                            }
                            else
                            {
                                SetToken(property.GetValue(instance), path, index + 1, value);
                            }
                        }
                        else
                        {
                            _logger.LogError(
                                "Could not parse token [" + token + "] because it wasn't expected to be an array but was: " +
                                property.PropertyType);
                        }
                    }
                    else
                    {
                        _logger.LogError("Could not parse token [" + token + "] because the property wasn't found in type " +
                                         instance.GetType() + ", path: " + string.Join(".", path));
                    }
                }
            }
            else
            {
                _logger.LogError("Could not parse path [" + string.Join(".", path) + "] in " + instance);
            }
        }

        private static bool IsArrayToken(string token)
        {
            // Only checks that both parentheses occur somewhere, not their order or what lies
            // between them.
            return token != null && token.Contains('(') && token.Contains(')');
        }

        /// <summary>
        /// Uses the last '(' and last ')' in the token: "items(5)" yields path "items" and id 5,
        /// while "items(x)" yields "items" and id -1 because the id text doesn't parse; with either
        /// parenthesis missing, path is null and id -1.
        /// </summary>
        private static void ParseArrayToken(string token, out string path, out int id)
        {
            int lparen = -1;
            int lidStart = -1;
            int ridEnd = -1;

            for (int i = 0; i < token.Length; i++)
            {
                if (token[i] == '(')
                {
                    lparen = i;
                    lidStart = i + 1;
                }
                else if (token[i] == ')')
                {
                    ridEnd = i;
                }
            }

            if (lparen != -1 && lidStart != -1 && ridEnd != -1)
            {
                path = token.Substring(0, lparen);

                int parsedID;

                if (int.TryParse(token.Substring(lidStart, ridEnd - lidStart), out parsedID))
                {
                    id = parsedID;
                }
                else
                {
                    id = -1;
                }
            }
            else
            {
                path = null;
                id = -1;
            }
        }

        /// <summary>
        /// Retrieves the array element with the specified id using the specified token
        /// </summary>
        /// <param name="instance">the object to search in for the array token and its id</param>
        /// <param name="arrayToken">the token of the array (json identifier)</param>
        /// <param name="id">the value of the array element's id to search for</param>
        /// <param name="createIfDoesntExist">if true, the model element will be created and cached if it's not found</param>
        /// <returns>the array element, or null if the array element couldn't be found</returns>
        public Object GetArrayElementByID(Object instance, string arrayToken, int id, bool createIfDoesntExist)
        {
            Object result = null;

            if (instance != null)
            {
                Dictionary<string, PropertyInfo> lut = GetTable(instance.GetType());

                if (arrayToken != null && lut.ContainsKey(arrayToken))
                {
                    PropertyInfo value = lut[arrayToken];
                    bool isArray = value.PropertyType.IsArray;

                    if (isArray)
                    {
                        // A null array is treated as empty, so with creation enabled the property
                        // ends up holding a one-element array.
                        Array arr = (Array) value.GetValue(instance) ?? Array.CreateInstance(value.PropertyType.GetElementType(), 0);

                        for (int i = 0; i < arr.Length; i++)
                        {
                            object obj = arr.GetValue(i);

                            if (obj != null)
                            {
                                // Each element's "id" is read through the same path lookup; an
                                // element type without a JSON "id" property logs an error and
                                // reads as 0. Null slots are skipped and the first match wins.
                                int objectID = GetValue<int>(obj, IDPath);

                                if (objectID == id)
                                {
                                    result = obj;
                                    break;
                                }
                            }
                        }

                        // Example: ids 3 and 7 with id 9 requested gives a new length-3 array
                        // holding the old two elements and a fresh element with id 9 at index 2.
                        // The enlarged array is assigned to the property before the element is
                        // inserted; both refer to the same array, so the property sees the insert.
                        if (result == null && createIfDoesntExist)
                        {
                            // Construct a new array with 1 additional array element for the new record
                            Type type = arr.GetType().GetElementType();
                            Array enlargedArray = Array.CreateInstance(type, arr.Length + 1);
                            Array.Copy(arr, enlargedArray, Math.Min(arr.Length, enlargedArray.Length));

                            // Cache the array to the identifier
                            value.SetValue(instance, enlargedArray);

                            // Create the array element
                            Object arrayElementObj = Activator.CreateInstance(type);
                            // The new element's id goes through SetValue, so an int id property
                            // gets it via Convert.ToInt32.
                            SetValue(arrayElementObj, IDPath, id);

                            // Insert the array element into the array
                            enlargedArray.SetValue(arrayElementObj, enlargedArray.Length - 1);

                            result = arrayElementObj;
                        }
                    }
                    else
                    {
                        _logger.LogError("Could not parse token [" + arrayToken +
                                         "] because it was expected to be an array but wasn't: " + value.PropertyType);
                    }
                }
                else
                {
                    _logger.LogError("Could not parse array element [" + id + "] because the array could not be found: " +
                                     arrayToken);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the cached table for the type or builds it from the public instance properties;
        /// only properties with a JsonPropertyAttribute are mapped, keyed by the attribute's
        /// PropertyName. Building outside pre-caching logs a warning and doesn't recurse into
        /// nested types.
        /// </summary>
        private Dictionary<string, PropertyInfo> GetTable(Type type, bool preCache = false)
        {
            if (_cachedTypes.ContainsKey(type))
            {
                return _cachedTypes[type];
            }
            else if(!preCache)
            {
                _logger.LogWarning("A pathing table was built at runtime (all types should be pre-cached at startup): " + type);
            }

            PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);

            Dictionary<string, PropertyInfo> lut = new Dictionary<string, PropertyInfo>();
            // Registering the table before scanning stops the recursion below from looping forever
            // on self-referencing or mutually referencing types, since a revisited type is found
            // in the cache.
            _cachedTypes[type] = lut;

            for (int i = 0; i < properties.Length; i++)
            {
                PropertyInfo property = properties[i];
                // The exact-type comparison means attributes derived from JsonPropertyAttribute
                // are not matched.
                JsonPropertyAttribute matchedAttribute = property.GetCustomAttributes(false).Where(a => a.GetType() == typeof(JsonPropertyAttribute))
                    .FirstOrDefault() as JsonPropertyAttribute;

                if (matchedAttribute != null)
                {
                    lut[matchedAttribute.PropertyName] = property;

                    // Recursively pre-cache the path for all nested tables (cannot have these get
                    //  initialized during runtime)
                    Type propertyType = property.PropertyType;

                    // For array properties the element type is what gets cached, since name(id)
                    // segments resolve into elements.
                    if (propertyType.IsArray)
                    {
                        propertyType = propertyType.GetElementType();
                    }

                    // Primitives, enums and strings are leaves with no JSON-mapped properties, so
                    // no tables are built for them.
                    if (preCache && !propertyType.IsPrimitive && !propertyType.IsEnum && propertyType != typeof(string))
                    {
                        GetTable(propertyType, preCache);
                    }
                }
            }

            _cachedTypes[type] = lut;
            return lut;
        }
    }

}
