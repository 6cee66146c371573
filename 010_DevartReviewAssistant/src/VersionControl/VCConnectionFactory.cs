/*
 * Creates version control connection objects from repository information by looking up a
 * connection type for each RepositoryType and instantiating it through reflection. The type table
 * is filled once, on the first CreateConnection call or the first subscription to
 * VCConnectionCreated. The same step registers a factory for ITfsRevisionProvider with
 * GlobalServiceProvider. The Tfs connection type and the revision provider both come from a
 * separate assembly that is loaded only on first request and then kept in tfsAssembly. Every new
 * connection is handed to VCConnectionCreated subscribers before it is returned.
 */
namespace Devart.ReviewAssistant.VersionControl
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Design;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using Devart.ReviewAssistant.Common;
    using Devart.ReviewAssistant.Models;

    /// <summary>
    /// Provides factory methods to create version control connections.
    /// </summary>
    public static class VCConnectionFactory
    {
        /// <summary>
        /// Maps each supported repository type to a delegate that yields the connection type. A
        /// delegate is used rather than a Type so that the Tfs entry can defer loading its assembly
        /// until a Tfs connection is actually requested. RepositoryType.None has no entry.
        /// </summary>
        private static readonly Dictionary<RepositoryType, Func<Type>> typesCache = new Dictionary<RepositoryType, Func<Type>>();

        private static EventHandler<VCConnectionEventArgs> vcConnectionCreated;

        /// <summary>
        /// Shared by LoadTfsConnectionType and CreateTfsRevisionProvider: whichever runs first
        /// loads the assembly, and the other reuses it.
        /// </summary>
        private static Assembly tfsAssembly;

        /// <summary>
        /// Occurs when <see cref="CreateConnection(RepositoryInfo,string)"/> is called.
        /// </summary>
        public static event EventHandler<VCConnectionEventArgs> VCConnectionCreated
        {
            add
            {
                // Subscribing fills the type table too, so the ITfsRevisionProvider registration
                // is in place even before any connection has been created.
                InitTypesCache();
                vcConnectionCreated += value;
            }

            remove
            {
                vcConnectionCreated -= value;
            }
        }

        /// <summary>
        /// Creates a new instance of <see cref="VCConnection"/> class that defines a connection with a repository.
        /// </summary>
        /// <param name="repository">A repository.</param>
        /// <returns>An instance of VCConnection that defines a connection to the specified repository.</returns>
        public static VCConnection CreateConnection(Repository repository)
        {
            return CreateConnection(repository.Info, repository.WorkingDirectory);
        }

        /// <summary>
        /// Creates a new instance of <see cref="VCConnection"/> class that defines a connection with a repository.
        /// </summary>
        /// <param name="repositoryInfo">Repository information.</param>
        /// <param name="workingDirectory">A working directory within the repository to perform version control operations.</param>
        /// <returns>An instance of VCConnection that defines a connection to the specified repository.</returns>
        public static VCConnection CreateConnection(RepositoryInfo repositoryInfo, string workingDirectory)
        {
            if (repositoryInfo == null)
            {
                throw new ArgumentNullException("repositoryInfo");
            }

            InitTypesCache();

            Func<Type> getConnectionType;
            // A type without an entry, such as None, leaves the delegate null, and the method
            // returns null instead of throwing.
            typesCache.TryGetValue(repositoryInfo.Type, out getConnectionType);
            if (getConnectionType == null)
            {
                return null;
            }

            // The connection type must have a public constructor that takes a RepositoryInfo and
            // then a string. The working directory is passed on as given, including an empty
            // string.
            var connection = (VCConnection)Activator.CreateInstance(
                getConnectionType(),
                new object[] { repositoryInfo, workingDirectory });

            if (vcConnectionCreated != null)
            {
                var eventArgs = new VCConnectionEventArgs(connection);
                vcConnectionCreated(connection, eventArgs);
            }

            return connection;
        }

        private static void InitTypesCache()
        {
            // The table is filled only while it is empty, so the service registration also happens
            // only once.
            if (typesCache.Count == 0)
            {
                typesCache.Add(RepositoryType.SVN, () => typeof(SvnConnection));
                typesCache.Add(RepositoryType.Mercurial, () => typeof(HgConnection));
                typesCache.Add(RepositoryType.Git, () => typeof(GitConnection));
                typesCache.Add(RepositoryType.Perforce, () => typeof(PerforceConnection));
                typesCache.Add(RepositoryType.TFS, LoadTfsConnectionType);

                GlobalServiceProvider.AddService<ITfsRevisionProvider>(CreateTfsRevisionProvider);
            }
        }

        private static Type LoadTfsConnectionType()
        {
            if (tfsAssembly == null)
            {
                tfsAssembly = AppDomain.CurrentDomain.Load("Devart.ReviewAssistant.VersionControl.Tfs" + StaticInfo.OneEightySixAssemblySuffix);
            }

            // Passing true makes GetType throw when the type is missing from the loaded assembly,
            // instead of returning null.
            return tfsAssembly.GetType("Devart.ReviewAssistant.TeamFoundation.TfsConnection", true);
        }

        private static ITfsRevisionProvider CreateTfsRevisionProvider(IServiceContainer container, Type serviceType)
        {
            if (tfsAssembly == null)
            {
                tfsAssembly = AppDomain.CurrentDomain.Load("Devart.ReviewAssistant.VersionControl.Tfs" + StaticInfo.OneEightySixAssemblySuffix);
            }

            return (ITfsRevisionProvider)Activator.CreateInstance(tfsAssembly.GetType("Devart.ReviewAssistant.TeamFoundation.TfsRevisionProvider", true));
        }
    }
}
