/*
 * Holds the application's option groups in one shared instance. Each group starts from a default
 * or empty model, and any change to a group raises this object's own change notification. Save
 * writes every group as XML under one root element in a fixed order, using one cached serializer
 * per type and an empty namespace set. Load reads the groups back in that same order and copies
 * each value into the existing group object. It then runs upgrade steps from the stored settings
 * version up to SettingsVersion, and returns false if any group failed to load, leaving that
 * group's current values in place.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.Common;

namespace Devart.ReviewAssistant.Store
{
  public class ReviewAssistantOptions : SerializableModel
  {
    /// <summary>
    /// Current settings schema version. Load upgrades stored settings whose
    /// GeneralOptions.SettingsVersion is lower, one step per version, and UpdateVersion has a step
    /// only for version 1.
    /// </summary>
    public const int SettingsVersion = 1;
    /// <summary>
    /// The private constructor makes this the only instance.
    /// </summary>
    public static readonly ReviewAssistantOptions Instance = new ReviewAssistantOptions();
    /// <summary>
    /// Filled lazily by GetSerializer, so each options type gets its serializer built once and
    /// reused by Save and LoadModel.
    /// </summary>
    private static readonly Dictionary<Type, XmlSerializer> _serializers = new Dictionary<Type, XmlSerializer>();
    private static readonly XmlSerializerNamespaces MyEmptyNs = new XmlSerializerNamespaces();
    static ReviewAssistantOptions()
    {
      // Mapping the empty prefix to the empty namespace makes Serialize omit the default xsi/xsd
      // namespace declarations on every group element.
      MyEmptyNs.Add(string.Empty, string.Empty);
    }
    /// <summary>
    /// The constructor copies these values into ConnectionOptions, and IsLoginDefault compares the
    /// live login against this field, so it has to keep these values. The password is held in its
    /// encoded form, the same form as the live value it is compared to.
    /// </summary>
    private ConnectionOptions _connectionOptions = new ConnectionOptions
                          {
                            ServerUrl = string.Format(ProductResources.DefaultServerUrl, ProductPaths.DefaultPort),
                            Timeout = 10,
                            IsAutoUpdate = true,
                            IsAutoUpdateOnlyOnStartup = false,
                            AutoUpdateMinutes = 10,
                            UserName = "Administrator",
                            Password = PasswordEncodeHelper.EncodePassword("Administrator")
                          };
    /// <summary>
    /// SettingsVersion starts at the current version, so fresh defaults need no upgrade. ProductId
    /// is a new random value per run until Load replaces it with the stored one.
    /// </summary>
    private GeneralOptions _generalOptions = new GeneralOptions
                                             {
                                               AutoUpdateCheck = true,
                                               LastUpdateCheck = DateTime.Now.AddDays(-1),
                                               ProductId = Guid.NewGuid().ToString("N"),
                                               SettingsVersion = SettingsVersion
                                             };
    private FilterOptions _filterOptions = new FilterOptions
                                           {
                                             ProjectName = string.Empty,
                                             FilterType = DataFilterType.AllReviews
                                           };

    /// <summary>
    /// Each group is a new model with its default copied in where a default field exists.
    /// CreateModel also subscribes to the group's change event, so the group objects must stay the
    /// same for the life of the instance.
    /// </summary>
    private ReviewAssistantOptions()
    {
      ConnectionOptions = CreateModel(_connectionOptions);
      FilterOptions = CreateModel(_filterOptions);
      DirectoryMappingOptions = CreateModel<DirectoryMappingOptions>();
      GeneralOptions = CreateModel(_generalOptions);
      VersionControlOptions = CreateModel<VersionControlOptions>();
      LayoutOptions = CreateModel<LayoutOptions>();
      UnreadOptions = CreateModel<UnreadOptions>();
      ConfirmnationOptions = CreateModel<ConfirmnationOptions>();
      RevisionFilterOptions = CreateModel<RevisionFilterOptions>();
      DiffToolOptions = CreateModel<DiffToolOptions>();
      ChooseRevisionDialogOptions = CreateModel<ChooseRevisionDialogOptions>();
      RecentReviewersOptions = CreateModel<RecentReviewersOptions>();
      RecentWatchersOptions = CreateModel<RecentWatchersOptions>();
      ReportOptions = CreateModel<ReportOptions>();
    }

    public ChooseRevisionDialogOptions ChooseRevisionDialogOptions { get; private set; }

    public ConnectionOptions ConnectionOptions { get; private set; }

    public FilterOptions FilterOptions { get; private set; }
    public DirectoryMappingOptions DirectoryMappingOptions { get; private set; }

    public GeneralOptions GeneralOptions { get; private set; }

    public VersionControlOptions VersionControlOptions { get; private set; }

    public LayoutOptions LayoutOptions { get; private set; }

    public UnreadOptions UnreadOptions { get; private set; }

    public ConfirmnationOptions ConfirmnationOptions { get; private set; }

    public RevisionFilterOptions RevisionFilterOptions { get; private set; }

    public DiffToolOptions DiffToolOptions { get; private set; }

    public RecentReviewersOptions RecentReviewersOptions { get; private set; }

    public RecentWatchersOptions RecentWatchersOptions { get; private set; }

    public ReportOptions ReportOptions { get; private set; }

    /// <summary>
    /// True only when the authentication mode, user name and encoded password all still equal the
    /// defaults. For example, changing only the password makes it return false.
    /// </summary>
    public bool IsLoginDefault()
    {
      return (ConnectionOptions.UseWindowsAuthentication == _connectionOptions.UseWindowsAuthentication) &&
        (ConnectionOptions.UserName == _connectionOptions.UserName) &&
        (ConnectionOptions.Password == _connectionOptions.Password);
    }

    /// <summary>
    /// Read moves past the XML declaration that Save writes, and ReadStartElement then consumes the
    /// root. Each LoadModel searches forward by type name, so the groups must come in Save's order.
    /// If one group's element is absent, ReadToFollowing runs to the end of the document, and every
    /// later group also fails and keeps its current values.
    /// </summary>
    protected override bool Load(XmlTextReader reader)
    {
      bool result = true;
      reader.Read();
      reader.ReadStartElement(ReviewAssistantOptionsNames.Root);
      result &= LoadModel(ConnectionOptions, reader);
      result &= LoadModel(FilterOptions, reader);
      // Stored filter types 10, 11 and 12 are not kept; they fall back to AllReviews.
      if (FilterOptions.FilterType == (DataFilterType) 10 ||
          FilterOptions.FilterType == (DataFilterType) 11 ||
          FilterOptions.FilterType == (DataFilterType) 12)
      {
        FilterOptions.FilterType = DataFilterType.AllReviews;
      }
      result &= LoadModel(DirectoryMappingOptions, reader);
      result &= LoadModel(GeneralOptions, reader);
      result &= LoadModel(VersionControlOptions, reader);
      result &= LoadModel(LayoutOptions, reader);
      result &= LoadModel(UnreadOptions, reader);
      result &= LoadModel(ConfirmnationOptions, reader);
      result &= LoadModel(RevisionFilterOptions, reader);
      result &= LoadModel(DiffToolOptions, reader);
      result &= LoadModel(ChooseRevisionDialogOptions, reader);
      result &= LoadModel(RecentReviewersOptions, reader);
      result &= LoadModel(RecentWatchersOptions, reader);
      result &= LoadModel(ReportOptions, reader);

      // Example: a file stored with version 0 runs UpdateVersion(1) and then records 1. A file at
      // version 1 or above runs no step. EndUpdate sits in finally, so it runs even if a step
      // throws.
      BeginUpdate();
      try
      {
        for (var i = GeneralOptions.SettingsVersion + 1; i <= SettingsVersion; ++i)
        {
          UpdateVersion(i);
          GeneralOptions.SettingsVersion = i;
        }
      }
      finally
      {
        EndUpdate();
      }

      return result;
    }

    /// <summary>
    /// Writes the declaration, the root and then each group, in the same order Load expects.
    /// </summary>
    protected override void Save(XmlTextWriter writer)
    {
      writer.WriteStartDocument();
      writer.WriteStartElement(ReviewAssistantOptionsNames.Root);

      Save(writer, ConnectionOptions);
      Save(writer, FilterOptions);
      Save(writer, DirectoryMappingOptions);
      Save(writer, GeneralOptions);
      Save(writer, VersionControlOptions);
      Save(writer, LayoutOptions);
      Save(writer, UnreadOptions);
      Save(writer, ConfirmnationOptions);
      Save(writer, RevisionFilterOptions);
      Save(writer, DiffToolOptions);
      Save(writer, ChooseRevisionDialogOptions);
      Save(writer, RecentReviewersOptions);
      Save(writer, RecentWatchersOptions);
      Save(writer, ReportOptions);

      writer.WriteEndElement();
      writer.WriteEndDocument();
      writer.Flush();
    }

    private static XmlSerializer GetSerializer<TOptions>()
    {
      XmlSerializer result;
      if (!_serializers.TryGetValue(typeof(TOptions), out result))
      {
        result = new XmlSerializer(typeof(TOptions));
        _serializers.Add(typeof(TOptions), result);
      }
      return result;
    }

    /// <summary>
    /// Any version other than 1 throws InvalidOperationException, so raising SettingsVersion
    /// requires adding a matching step here.
    /// </summary>
    private void UpdateVersion(int version)
    {
      if (version == 1)
        UpdateVersion_1();
      else
        throw new InvalidOperationException();
    }

    /// <summary>
    /// Shifts stored read stamps by the gap between normalized UTC now and normalized local now.
    /// For example, at three hours ahead of UTC the difference is −3 h, so a 12:00 stamp becomes
    /// 09:00. Comment entries without a stamp pair, and review entries stamped DateTime.MinValue,
    /// are removed rather than shifted.
    /// </summary>
    private void UpdateVersion_1()
    {
      UnreadOptions.BeginUpdate();
      try
      {
        TimeSpan difference = DateTimeHelper.Normalize(DateTime.UtcNow, true) - DateTimeHelper.Normalize(DateTime.Now, true);

        var commentReadStates = UnreadOptions.Comments.serializationAdapter;
        foreach (var commentReadState in commentReadStates.GetAllItems())
        {
          var datePair = commentReadState.Value.Stamp;
          if (datePair != null)
          {
            datePair.Date1 = DateTimeHelper.SafeAdd(datePair.Date1, difference);
            datePair.Date2 = DateTimeHelper.SafeAdd(datePair.Date2, difference);
          }
          else
            commentReadStates.Remove(commentReadState.Key);
        }

        var reviewReadStates = UnreadOptions.Reviews.serializationAdapter;
        foreach (var reviewReadState in reviewReadStates.GetAllItems())
        {
          if (reviewReadState.Value.Stamp != DateTime.MinValue)
            reviewReadState.Value.Stamp = DateTimeHelper.SafeAdd(reviewReadState.Value.Stamp, difference);
          else
            reviewReadStates.Remove(reviewReadState.Key);
        }
      }
      finally
      {
        UnreadOptions.EndUpdate();
      }
    }

    private TOptions CreateModel<TOptions>() where TOptions : ModelBase<TOptions>, new()
    {
      return CreateModel<TOptions>(null);
    }

    /// <summary>
    /// With a null default the model keeps its constructor values. Changed is subscribed with this
    /// instance as the owner, so every group reports through Handle_ModelChanged.
    /// </summary>
    private TOptions CreateModel<TOptions>(TOptions defaultValue) where TOptions : ModelBase<TOptions>, new()
    {
      var result = new TOptions();
      if (defaultValue != null)
        result.Assign(defaultValue);
      result.Changed.AddHandler(this, Handle_ModelChanged);
      return result;
    }

    /// <summary>
    /// Forwards a change in any group as a change of the whole options object.
    /// </summary>
    private void Handle_ModelChanged(object sender, EventArgs e)
    {
      OnChange();
    }

    private void Save<TOptions>(XmlTextWriter writer, TOptions options)
    {
      GetSerializer<TOptions>().Serialize(writer, options, MyEmptyNs);
    }

    /// <summary>
    /// The value is copied into the existing group with Assign, not swapped in, so references to
    /// the group and its change subscription stay valid. Any exception while deserializing is
    /// caught, and the method returns false with the group unchanged.
    /// </summary>
    private bool LoadModel<TOptions>(TOptions options, XmlTextReader reader) where TOptions : ModelBase<TOptions>, new()
    {
      if (reader.ReadToFollowing(typeof(TOptions).Name))
        try
        {
          TOptions value = GetSerializer<TOptions>().Deserialize(reader) as TOptions;
          if (value != null)
          {
            options.Assign(value);
            return true;
          }
        }
        catch
        {
        }
      return false;
    }
  }
}
