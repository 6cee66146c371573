/*
 * Records which files the user has tied to which review, so the add-comment action can skip its
 * prompt for them. One instance lives between Create and Destroy; GetInstance returns null before
 * Create and after Destroy. Each entry is a path and review id pair, held by a DocumentObserver
 * subclass that reads the path from the key.
 */
using System;
using Devart.ReviewAssistant;

/// <summary>
/// Keeps track of documents observed for a review.
/// </summary>
internal sealed class DocumentObserverHost : IDisposable
{
    private readonly ObservedDocumentObserver _observer;

    private static DocumentObserverHost _instance;

    private DocumentObserverHost()
    {
        _observer = new ObservedDocumentObserver();
    }

    public static DocumentObserverHost GetInstance()
    {
        return _instance;
    }

    private static void SetInstance( DocumentObserverHost instance )
    {
        _instance = instance;
    }

    public static void Create()
    {
        SetInstance( new DocumentObserverHost() );
    }

    /// <summary>
    /// The observer is disposed before the static instance is cleared; calling Destroy again does
    /// nothing.
    /// </summary>
    public static void Destroy()
    {
        if( GetInstance() != null )
        {
            ( ( IDisposable )GetInstance() ).Dispose();
            SetInstance( null );
        }
    }

    public bool IsObserved( string filePath, Guid id )
    {
        return _observer.Contains( new ObservedDocumentKey( filePath, id ) );
    }

    public void Observe( string filePath, Guid id )
    {
        _observer.Observe( new ObservedDocumentKey( filePath, id ) );
    }

    void IDisposable.Dispose()
    {
        _observer.Dispose();
    }

    /// <summary>
    /// Two keys are equal when their paths match by case-sensitive ordinal comparison and their ids
    /// are equal, so paths differing only in letter case form separate entries.
    /// </summary>
    private sealed class ObservedDocumentKey : IEquatable< ObservedDocumentKey >
    {
        private string _path;
        private Guid _id;

        public ObservedDocumentKey( string path, Guid id )
        {
            SetPath( path );
            SetId( id );
        }

        public string GetPath()
        {
            return _path;
        }

        private void SetPath( string path )
        {
            _path = path;
        }

        public Guid GetId()
        {
            return _id;
        }

        private void SetId( Guid id )
        {
            _id = id;
        }

        public bool Equals( ObservedDocumentKey other )
        {
            return other.GetPath() == GetPath() && other.GetId() == GetId();
        }
    }

    private sealed class ObservedDocumentObserver : DocumentObserver< ObservedDocumentKey >
    {
        protected override string GetFilePath( ObservedDocumentKey key )
        {
            return key.GetPath();
        }
    }
}
