/*
 * Written from its caller, ReviewRepositoryViewModel, which groups file view models by folder:
 * a pair of a folder's full path (lx) and its path relative to the working directory (ly), equal
 * when both parts are equal, so that GroupBy puts the files of one folder together.
 */
using System;
using System.Collections.Generic;

namespace Devart.ReviewAssistant
{
    internal sealed class DirectoryKey<TFull, TRelative> : IEquatable<DirectoryKey<TFull, TRelative>>
    {
        private readonly TFull fullDirectory;
        private readonly TRelative relativeDirectory;

        public DirectoryKey(TFull fullDirectory, TRelative relativeDirectory)
        {
            this.fullDirectory = fullDirectory;
            this.relativeDirectory = relativeDirectory;
        }

        public TFull lx()
        {
            return fullDirectory;
        }

        public TRelative ly()
        {
            return relativeDirectory;
        }

        public bool Equals(DirectoryKey<TFull, TRelative> other)
        {
            return other != null
                && EqualityComparer<TFull>.Default.Equals(fullDirectory, other.fullDirectory)
                && EqualityComparer<TRelative>.Default.Equals(relativeDirectory, other.relativeDirectory);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DirectoryKey<TFull, TRelative>);
        }

        public override int GetHashCode()
        {
            return EqualityComparer<TFull>.Default.GetHashCode(fullDirectory) ^ EqualityComparer<TRelative>.Default.GetHashCode(relativeDirectory);
        }
    }
}
