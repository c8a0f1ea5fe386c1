/*
 * Defines a custom configuration section with three keyed collections: device categories keyed by
 * id, activities keyed by name, and general name/value settings keyed by name. Each collection
 * class builds its own element type and reports that element's key attribute, which the
 * configuration system uses to identify entries. ReadGeneral fetches the section registered as
 * "DeviceConfiguration" and scans its general list. A small static helper reports unexpected
 * exceptions to the user in a message box.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;
using System.Windows;

namespace EvnoLia
{
  /// <summary>
  /// One activity entry; only name is required and it is the key, while displayName and category
  /// may be omitted.
  /// </summary>
  public class ActivityConfigurationElement : ConfigurationElement
  {
    [ConfigurationProperty("name", IsKey = true, IsRequired = true)]
    public string Name { get { return ((string)base["name"]); } }

    [ConfigurationProperty("displayName", IsKey = false, IsRequired = false)]
    public string DisplayName { get { return ((string)base["displayName"]); } }

    [ConfigurationProperty("category", IsKey = false, IsRequired = false)]
    public string Category { get { return ((string)base["category"]); } }
  }

  public class ActivityConfigurationList : ConfigurationElementCollection
  {
    protected override ConfigurationElement CreateNewElement()
    {
      return new ActivityConfigurationElement();
    }

    protected override object GetElementKey(ConfigurationElement element)
    {
      return ((ActivityConfigurationElement)element).Name;
    }
  }

  /// <summary>
  /// One device category keyed by id; name is also required, and assembly is optional.
  /// </summary>
  public class DeviceCategoryElement : ConfigurationElement
  {
    [ConfigurationProperty("id", IsKey = true, IsRequired = true)]
    public string Id { get { return ((string)base["id"]); } }

    [ConfigurationProperty("name", IsKey = false, IsRequired = true)]
    public string Name { get { return ((string)base["name"]); } }

    [ConfigurationProperty("assembly", IsKey = false, IsRequired = false)]
    public string Assembly { get { return ((string)base["assembly"]); } }
  }

  public class DeviceCategoryList : ConfigurationElementCollection
  {
    protected override ConfigurationElement CreateNewElement()
    {
      return new DeviceCategoryElement();
    }

    protected override object GetElementKey(ConfigurationElement element)
    {
      return ((DeviceCategoryElement)element).Id;
    }
  }

  /// <summary>
  /// A name/value pair where both attributes are required; name is the key that ReadGeneral matches
  /// against.
  /// </summary>
  public class GeneralElement : ConfigurationElement
  {
    [ConfigurationProperty("name", IsKey = true, IsRequired = true)]
    public string Name { get { return ((string)base["name"]); } }

    [ConfigurationProperty("value", IsKey = false, IsRequired = true)]
    public string Value { get { return ((string)base["value"]); } }
  }

  public class GeneralList : ConfigurationElementCollection
  {
    protected override ConfigurationElement CreateNewElement()
    {
      return new GeneralElement();
    }

    protected override object GetElementKey(ConfigurationElement element)
    {
      return ((GeneralElement)element).Name;
    }
  }

  public class EvnoLiaConfiguration : ConfigurationSection
  {
    [ConfigurationProperty("deviceCategories", IsDefaultCollection = true)]
    public DeviceCategoryList Devices
    {
      get { return ((DeviceCategoryList)base["deviceCategories"]); }
      set { base["deviceCategories"] = value; }
    }

    [ConfigurationProperty("activities", IsDefaultCollection = false)]
    public ActivityConfigurationList Activities
    {
      get { return ((ActivityConfigurationList)base["activities"]); }
      set { base["activities"] = value; }
    }

    [ConfigurationProperty("general", IsDefaultCollection = false)]
    public GeneralList General
    {
      get { return ((GeneralList)base["general"]); }
      set { base["general"] = value; }
    }

    /// <summary>
    /// Returns the value of the first general entry whose name matches exactly (ordinal,
    /// case-sensitive), or null when the name is null, empty or not found; e.g. asking for "x" when
    /// no entry is named "x" gives null.
    /// </summary>
    internal static string ReadGeneral(string Name)
    {
      // attempt to find a general configuration entry that matches the name that is given
      string Value = null;
      if (!string.IsNullOrEmpty(Name))
      {
        // The section must be registered under this name and be of this type, since the result is
        // cast and then dereferenced in the loop.
        EvnoLiaConfiguration Config = (EvnoLiaConfiguration)ConfigurationManager.GetSection("DeviceConfiguration");
        foreach (GeneralElement element in Config.General)
        {
          if (element.Name == Name)
          {
            Value = element.Value;
            break;
          }
        }
      }
      return Value;
    }
  }



  public static class ErrorHandler
  {
    /// <summary>
    /// Blocks with a modal error box listing the message, source and stack trace, separated by
    /// blank lines.
    /// </summary>
    public static void ErrMsg(Exception ex)
    {
      MessageBox.Show("Unexpected error occurred: " + ex.Message + "\n\n" + ex.Source + "\n\n" + ex.StackTrace, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
    }
  }
}
