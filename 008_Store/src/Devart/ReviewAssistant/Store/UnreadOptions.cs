/*
 * Keeps per-user read state for reviews, comments and file items in three keyed stores, and sends
 * each change to other processes as an IPC broadcast. A store's SetValue or RemoveValue updates
 * its dictionary, calls the owner's OnChange, then raises its changed event. The owner subscribed
 * to that event in its constructor and turns each change into a command object. Between
 * BeginSynchonization and EndSynchonization the handlers send nothing, and whether broadcasts are
 * sent at all is read once from the registry and cached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Devart.Common;
using Devart.ReviewAssistant;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Store
{
    public class UnreadOptions : ModelBase<UnreadOptions>
    {
        /// <summary>
        /// A keyed store whose stamps must be reference types, so that a null stamp in the changed
        /// event can mean the key was removed.
        /// </summary>
        public class Items<TKey, TStamp> where TStamp : class, IEquatable<TStamp>
        {
            [EditorBrowsable(EditorBrowsableState.Never)]
            internal readonly DictionarySerializationAdapter<TKey, TStamp> serializationAdapter;
            private readonly Dictionary<TKey, TStamp> items;
            private readonly UnreadOptions unreadOptions;

            public Items(UnreadOptions unreadOptions)
            {
                this.unreadOptions = unreadOptions;
                items = new Dictionary<TKey, TStamp>();
                serializationAdapter = DictionarySerializationAdapter.From(items);
            }

            private ParamEventHandler<TKey, TStamp> changed;

            /// <summary>
            /// Lock-free subscription: it combines the handler with the current list, then swaps
            /// with CompareExchange, and retries if another thread changed the field between the
            /// read and the swap.
            /// </summary>
            internal void AddHandler(ParamEventHandler<TKey, TStamp> value)
            {
                var handler = changed;
                ParamEventHandler<TKey, TStamp> lastHandler;
                do
                {
                    lastHandler = handler;
                    var newHandler = (ParamEventHandler<TKey, TStamp>)Delegate.Combine(lastHandler, value);
                    handler = Interlocked.CompareExchange(ref changed, newHandler, lastHandler);
                } while (handler != lastHandler);
            }

            /// <summary>
            /// Same retry loop as AddHandler; removing a handler that is not subscribed leaves the
            /// list as it was.
            /// </summary>
            internal void RemoveHandler(ParamEventHandler<TKey, TStamp> value)
            {
                var handler = changed;
                ParamEventHandler<TKey, TStamp> lastHandler;
                do
                {
                    lastHandler = handler;
                    var newHandler = (ParamEventHandler<TKey, TStamp>)Delegate.Remove(lastHandler, value);
                    handler = Interlocked.CompareExchange(ref changed, newHandler, lastHandler);
                } while (handler != lastHandler);
            }

            public bool TryGetValue(TKey itemId, out TStamp value)
            {
                return items.TryGetValue(itemId, out value);
            }

            /// <summary>
            /// Does nothing for an unknown key, so neither OnChange nor the event fires; on removal
            /// the event carries a null stamp.
            /// </summary>
            public void RemoveValue(TKey itemId)
            {
                if (!items.ContainsKey(itemId))
                    return;

                items.Remove(itemId);
                unreadOptions.OnChange();

                OnChanged(ParamEventArgs.From(itemId, (TStamp)null));
            }

            /// <summary>
            /// Skips the write when the stored stamp equals the new one, so setting the same stamp
            /// twice raises only one change and one broadcast.
            /// </summary>
            public void SetValue(TKey itemId, TStamp value)
            {
                TStamp oldValue;
                if (items.TryGetValue(itemId, out oldValue) && oldValue.Equals(value))
                    return;

                items[itemId] = value;
                unreadOptions.OnChange();

                OnChanged(ParamEventArgs.From(itemId, value));
            }

            /// <summary>
            /// Replaces the contents without calling OnChange or raising the event, so copying
            /// state triggers no broadcasts.
            /// </summary>
            internal void CopyFrom(Items<TKey, TStamp> obj)
            {
                items.Clear();
                foreach (var item in obj.items)
                    items.Add(item.Key, item.Value);
            }

            private void OnChanged(ParamEventArgs<TKey, TStamp> e)
            {
                // Copies the delegate to a local first, so a handler removed on another thread
                // between the null check and the call cannot leave a null to invoke.
                var handler = changed;
                if (handler != null)
                    handler(this, e);
            }
        }

        /// <summary>
        /// Stores each stamp wrapped in ItemReadState, which also carries a ReadState.
        /// </summary>
        public sealed class ReadStateItems<TKey, TStamp> : Items<TKey, ItemReadState<TStamp>> where TStamp : IEquatable<TStamp>
        {
            public ReadStateItems(UnreadOptions unreadOptions) : base(unreadOptions)
            {
            }
        }

        private readonly ReadStateItems<Guid, DateTime> reviews;
        private readonly ReadStateItems<Guid, DatePair> comments;
        private readonly Items<FileItemKey, FileItemStamp> fileItems;
        /// <summary>
        /// A counter rather than a flag, so nested Begin/End pairs keep synchronization on until
        /// the outermost End.
        /// </summary>
        private int synchronizingCount;
        /// <summary>
        /// Null means the registry has not been read yet; after the first broadcast it holds the
        /// cached answer.
        /// </summary>
        private bool? recordGuiChanges;

        public UnreadOptions()
        {
            reviews = new ReadStateItems<Guid, DateTime>(this);
            comments = new ReadStateItems<Guid, DatePair>(this);
            fileItems = new Items<FileItemKey, FileItemStamp>(this);

            reviews.AddHandler(reviews_Changed);
            comments.AddHandler(comments_Changed);
            fileItems.AddHandler(fileItems_Changed);
        }

        public bool IsSynchronizing
        {
            get { return synchronizingCount > 0; }
        }

        /// <summary>
        /// The stores themselves are not serialized; their contents go through the adapter
        /// properties below.
        /// </summary>
        [XmlIgnore]
        public ReadStateItems<Guid, DateTime> Reviews
        {
            get { return reviews; }
        }

        [XmlIgnore]
        public ReadStateItems<Guid, DatePair> Comments
        {
            get { return comments; }
        }

        [XmlIgnore]
        public Items<FileItemKey, FileItemStamp> FileItems
        {
            get { return fileItems; }
        }

        /// <summary>
        /// Exposes the reviews dictionary to the XML serializer under these element names.
        /// </summary>
        [XmlArrayItem("Item")]
        [XmlArray("ReviewReadStates")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public DictionarySerializationAdapter<Guid, ItemReadState<DateTime>> ReadStatesSerializationAdapter
        {
            get { return reviews.serializationAdapter; }
        }

        [XmlArray("CommentReadStates")]
        [XmlArrayItem("Item")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public DictionarySerializationAdapter<Guid, ItemReadState<DatePair>> CommentReadStatesSerializationAdapter
        {
            get { return comments.serializationAdapter; }
        }

        [XmlArrayItem("Item")]
        [XmlArray("FileItemReadStates")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public DictionarySerializationAdapter<FileItemKey, FileItemStamp> FileItemReadStatesSerializationAdapter
        {
            get { return fileItems.serializationAdapter; }
        }

        /// <summary>
        /// Must be paired with EndSynchonization; End undoes the two steps in reverse order.
        /// </summary>
        public void BeginSynchonization()
        {
            synchronizingCount++;
            BeginUpdate();
        }

        public void EndSynchonization()
        {
            EndUpdate();
            synchronizingCount--;
        }

        /// <summary>
        /// Copies the three stores; because CopyFrom raises no events, assigning state broadcasts
        /// nothing.
        /// </summary>
        protected override void AssignInternal(UnreadOptions obj)
        {
            reviews.CopyFrom(obj.reviews);
            comments.CopyFrom(obj.comments);
            fileItems.CopyFrom(obj.fileItems);
        }

        /// <summary>
        /// Broadcasts only while the per-user registry value under the product key is absent; the
        /// lookup runs once per instance and is reused.
        /// </summary>
        private void SendBroadcast(IpcCommand e)
        {
            if (recordGuiChanges == null)
            {
                recordGuiChanges = RegistryHelper.LoadUserValue(ProductPaths.RegistryKey, ResourceStrings.GetString(-170846142)) == null;
            }

            if (recordGuiChanges.Value)
            {
                IpcService.Instance.SendBroadcast(e);
            }
        }

        /// <summary>
        /// A null stamp (removal) gives stampIsValid false with ReadState.NotLoaded and
        /// DateTime.MinValue, so receivers can tell removal from a real state.
        /// </summary>
        private void reviews_Changed(object sender, ParamEventArgs<Guid, ItemReadState<DateTime>> e)
        {
            if (IsSynchronizing)
                return;

            var reviewId = e.Param1;
            var itemReadState = e.Param2;
            var readState = ReadState.NotLoaded;
            var stamp = DateTime.MinValue;
            var stampIsValid = itemReadState != null;
            if (stampIsValid)
            {
                readState = itemReadState.ReadState;
                stamp = itemReadState.Stamp;
            }

            var command = new IpcReviewReadStateCommand(reviewId, stampIsValid, stamp, readState);
            SendBroadcast(command);
        }

        /// <summary>
        /// Unpacks the DatePair into posted and edited times; for a removal both stay
        /// DateTime.MinValue and the state is NotLoaded.
        /// </summary>
        private void comments_Changed(object sender, ParamEventArgs<Guid, ItemReadState<DatePair>> e)
        {
            if (IsSynchronizing)
                return;

            var commentId = e.Param1;
            var itemReadState = e.Param2;
            var readState = ReadState.NotLoaded;
            var posted = DateTime.MinValue;
            var edited = DateTime.MinValue;
            var stampIsValid = itemReadState != null;
            if (stampIsValid)
            {
                readState = itemReadState.ReadState;
                posted = itemReadState.Stamp.Date1;
                edited = itemReadState.Stamp.Date2;
            }

            var command = new IpcCommentReadStateCommand(commentId, stampIsValid, posted, edited, readState);
            SendBroadcast(command);
        }

        /// <summary>
        /// The key splits into repository id and path hash; for a removal the edition and revision
        /// hash are sent as -1 with stampIsValid false.
        /// </summary>
        private void fileItems_Changed(object sender, ParamEventArgs<FileItemKey, FileItemStamp> e)
        {
            if (IsSynchronizing)
                return;

            var reviewRepositoryId = e.Param1.ReviewRepositoryId;
            var relativePathHash = e.Param1.RelativePathHash;
            var fileItemReadState = e.Param2;
            var editionNo = -1;
            var revisionHash = -1;
            var stampIsValid = fileItemReadState != null;
            if (stampIsValid)
            {
                editionNo = fileItemReadState.EditionNo;
                revisionHash = fileItemReadState.RevisionHash;
            }

            var command = new IpcFileItemReadStateCommand(reviewRepositoryId, relativePathHash, stampIsValid, editionNo, revisionHash);
            SendBroadcast(command);
        }
    }
}
