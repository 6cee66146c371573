/*
 * Bundles a set of change items with two flags, one for applying the changes and one for silent
 * mode, for handing to code that resolves them. All three values are set in the constructor and
 * cannot be changed afterwards, since the setters are private.
 */
namespace Devart.ReviewAssistant.Store
{
	public class ResolveChangesData
	{
		#region Fields (3) 

		private ChangeItemCollection changes;
		private bool applyChanges;
		private bool silentMode;

		#endregion Fields 

		#region Constructors (1) 

		public ResolveChangesData(ChangeItemCollection changes, bool applyChanges, bool silentMode)
		{
			ChangesCollection = changes;
			ApplyChanges = applyChanges;
			SilentMode = silentMode;
		}

		#endregion Constructors 

		#region Properties (3) 

		/// <summary>
		/// Only the constructor assigns it, so the reference stays fixed for this object's
		/// lifetime.
		/// </summary>
		public ChangeItemCollection ChangesCollection
		{
			get { return changes; }
			private set { changes = value; }
		}

		public bool ApplyChanges
		{
			get { return applyChanges; }
			private set { applyChanges = value; }
		}

		public bool SilentMode
		{
			get { return silentMode; }
			private set { silentMode = value; }
		}

		#endregion Properties 
	}
}
