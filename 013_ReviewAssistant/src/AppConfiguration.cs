/*
 * Builds the server's product identity from the executing assembly's version: a display name from
 * major, minor and build, identifiers with a series code, and title, author, paths and other build
 * settings assembled from shared string constants. Only the value passed to SetProductName is kept
 * here, and GetVersionText reads it back.
 */
using System;
using System.Globalization;
using System.Reflection;

using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;

sealed class AppConfiguration : BuildInfo
{
  string productName;

  public AppConfiguration()
  {
    string productFolderPath = RAStrings.ProductFolderPath;
    string applicationDataFolder = DevartCommonPaths.ApplicationDataFolderName;
    string commonFilesFolder = DevartCommonPaths.CommonFilesFolderName;
    string trustUrl = DevartCommonPaths.ClientInstallTrustUrl;

    AssemblyName assemblyName = Assembly.GetExecutingAssembly().GetName();
    // The series joins the major and minor digits and appends "00", so version 3.2 gives "3200";
    // with a two-digit minor, 1.10 and 11.0 would both give "11000".
    if (assemblyName.Version.Minor > 9)
      throw new InvalidOperationException("Version minor numer is more than 9");
    
    string series = assemblyName.Version.Major.ToString() + assemblyName.Version.Minor.ToString() + "00";
    SetProductName(string.Format("Devart ReviewAssistant Server {0}.{1}.{2}", assemblyName.Version.Major, assemblyName.Version.Minor, assemblyName.Version.Build));
    SetIdentifiers(new Guid("054b8515-6d15-44c9-9dc1-ec1faf280aed"), new Guid("1C0A6BAC-8165-4871-B4FC-B60C406F0F4A"), series);

    string homePage = Comment;
    // A non-empty Comment is prefixed with the slash constant before it is added to the title.
    if (!string.IsNullOrEmpty(homePage))
      homePage = RAStrings.SlashCharacter + homePage;

    SetTitle(RAStrings.ProductDevart + homePage);
    SetAuthor(string.Format("{0}", RAStrings.ProductDevart, homePage));
    SetCopyright(RAStrings.ProductName + GetTitle());
    SetCulture(ProductPaths.ConfigFolderName);
    // The build suffix is inserted after the application data folder for this path, but not for
    // the logs path on the next line.
    SetConfigKey(applicationDataFolder + BuildInfo.GetBuildSuffix(true) + productFolderPath);
    SetReleaseNotes(applicationDataFolder + productFolderPath + RAStrings.LogsFolderPath);
    SetWebsite(trustUrl + RAStrings.ClientUpdateAgreementUrl);

    string commonProgramFilesFolder = RAStrings.ProductDevart;
    string installerFormat = commonFilesFolder + BuildInfo.GetBuildSuffix(true) + productFolderPath + RAStrings.ProductInstaller;

    SetEdition(string.Format(installerFormat, commonProgramFilesFolder, GetSeries(), CultureInfo.InvariantCulture));
    SetTrademark(null);
    SetSupportContact(applicationDataFolder + BuildInfo.GetBuildSuffix(true) + productFolderPath + DevartCommonPaths.ServerConfigFileName);
    SetDistributor(RAStrings.ProductFolderPath);
    SetLegal(null);
  }

  public string GetVersionText()
  {
    return productName;
  }

  private void SetProductName(string value)
  {
    productName = value;       
  }
}
