namespace Source.Core.Caches {
    public enum UserStorageState {
        Invalid,
        Shallow, // AccountAccess data only, not sufficient for rendering UI
        FullFresh, // Full User data, just cached
        FullStale, // Full User data, previously cached

        // Names other copies of the client use for the same values.
        Added = Shallow,
        Cached = Shallow,
    }
    
    public struct PathToken {
        public string Identifier;
        public bool IsArray;
        public int Id;
    }
}
