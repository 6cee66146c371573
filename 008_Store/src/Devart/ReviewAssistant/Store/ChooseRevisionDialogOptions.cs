/*
 * Stores the layout state of a dialog (a maximized flag, two row heights and a window size) plus
 * one RevisionFilter per repository id. Each scalar setter does nothing when the value is
 * unchanged. Otherwise it stores the new value and raises OnChange inside a BeginUpdate/EndUpdate
 * pair from ModelBase. The filter dictionary reaches XML serialization only through an adapter
 * built over that same dictionary instance.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Devart.ReviewAssistant.Store
{
    public class ChooseRevisionDialogOptions : ModelBase<ChooseRevisionDialogOptions>
    {
        public ChooseRevisionDialogOptions()
        {
            _revisionFilters = new Dictionary<Guid, RevisionFilter>();
            // The adapter wraps this exact dictionary, so it must be created after it and stays
            // valid only while the instance is never replaced.
            _chooseRevisionDialogSerializationAdapter = DictionarySerializationAdapter.From(_revisionFilters);
        }


        private Dictionary<Guid, RevisionFilter> _revisionFilters;
        private DictionarySerializationAdapter<Guid, RevisionFilter> _chooseRevisionDialogSerializationAdapter;
        private Boolean _maximize;
        private Double _revisionsRowHeight;
        private Double _filesRowHeight;
        private Size _windowSize;


        public Boolean Maximize
        {
            get { return _maximize; }
            set
            {
                // Equal values return early, so repeated assignments raise no change notification.
                if (_maximize != value)
                {
                    BeginUpdate();
                    // finally ensures EndUpdate runs even if OnChange throws, keeping BeginUpdate
                    // and EndUpdate paired.
                    try
                    {
                        _maximize = value;
                        OnChange();
                    }
                    finally
                    {
                        EndUpdate();
                    }
                }
            }
        }

        public Double RevisionsRowHeight
        {
            get { return _revisionsRowHeight; }
            set
            {
                if (_revisionsRowHeight != value)
                {
                    BeginUpdate();
                    try
                    {
                        _revisionsRowHeight = value;
                        OnChange();
                    }
                    finally
                    {
                        EndUpdate();
                    }
                }
            }
        }

        public Double FilesRowHeight
        {
            get { return _filesRowHeight; }
            set
            {
                if (_filesRowHeight != value)
                {
                    BeginUpdate();
                    try
                    {
                        _filesRowHeight = value;
                        OnChange();
                    }
                    finally
                    {
                        EndUpdate();
                    }
                }
            }
        }

        public Size WindowSize
        {
            get { return _windowSize; }
            set
            {
                if (_windowSize != value)
                {
                    BeginUpdate();
                    try
                    {
                        _windowSize = value;
                        OnChange();
                    }
                    finally
                    {
                        EndUpdate();
                    }
                }
            }
        }

        /// <summary>
        /// Serialized as an XML array named ChooseRevisionDialogOptions with one Repository element
        /// per entry; hidden from IntelliSense as it serves only serialization.
        /// </summary>
        [XmlArrayItem("Repository"), XmlArray("ChooseRevisionDialogOptions"), EditorBrowsable(EditorBrowsableState.Never)]
        public DictionarySerializationAdapter<Guid, RevisionFilter> ChooseRevisionDialogSerializationAdapter
        {
            get { return _chooseRevisionDialogSerializationAdapter; }
        }


        /// <summary>
        /// For an unknown repository, returns the default value of RevisionFilter that TryGetValue
        /// leaves in the out variable.
        /// </summary>
        public RevisionFilter GetRevisionFilter(Guid repositoryId)
        {
            RevisionFilter filter;
            _revisionFilters.TryGetValue(repositoryId, out filter);
            return filter;
        }

        /// <summary>
        /// Adds or overwrites the entry and always raises OnChange, even when the same filter was
        /// already stored; no BeginUpdate/EndUpdate pair surrounds it.
        /// </summary>
        public void SetRevisionFilter(Guid repositoryId, RevisionFilter filter)
        {
            _revisionFilters[repositoryId] = filter;
            OnChange();
        }


        protected override void AssignInternal(ChooseRevisionDialogOptions obj)
        {
            // Clears in place instead of reassigning so the serialization adapter keeps pointing
            // at the live dictionary; with a null source the filters end empty while the four
            // scalar properties keep their values.
            _revisionFilters.Clear();
            if (obj != null)
            {
                foreach (KeyValuePair<Guid, RevisionFilter> pair in obj._revisionFilters)
                    _revisionFilters.Add(pair.Key, pair.Value);

                // Copies go through the setters, so each raises a change only when it differs from
                // the current value.
                Maximize = obj.Maximize;
                RevisionsRowHeight = obj.RevisionsRowHeight;
                FilesRowHeight = obj.FilesRowHeight;
                WindowSize = obj.WindowSize;
            }
        }
    }
}
