/*
 * Binds the "telmex" section of the application configuration to typed properties holding API
 * credentials and default conference owner details, which TelmexService reads both to log in and
 * to fill in the owner when creating a conference.
 */
using System;
using System.Configuration;

namespace Telmex
{
  public class TelmexConfigurationSection : ConfigurationSection
  {
    [ConfigurationProperty("apiUsername")]
    public string ApiUsername
    {
      get
      {
        return (string)this["apiUsername"];
      }
      set
      {
        this["apiUsername"] = value;
      }
    }

    [ConfigurationProperty("apiSecret")]
    public string ApiSecret
    {
      get
      {
        return (string)this["apiSecret"];
      }
      set
      {
        this["apiSecret"] = value;
      }
    }

    [ConfigurationProperty("defaultResponsibleId")]
    public string DefaultResponsibleId
    {
      get
      {
        return (string)this["defaultResponsibleId"];
      }
      set
      {
        this["defaultResponsibleId"] = value;
      }
    }

    [ConfigurationProperty("defaultResponsibleEmail")]
    public string DefaultResponsibleEmail
    {
      get
      {
        return (string)this["defaultResponsibleEmail"];
      }
      set
      {
        this["defaultResponsibleEmail"] = value;
      }
    }

    /// <summary>
    /// True only when the section exists and all four values are non-blank, so callers can check it
    /// before Login() or CreateConference(Conference), which read the same section.
    /// </summary>
    public static bool IsConfigured()
    {
      var section = ConfigurationManager.GetSection("telmex") as TelmexConfigurationSection;

      return section != null && !(String.IsNullOrWhiteSpace(section.ApiUsername)
        || String.IsNullOrWhiteSpace(section.ApiSecret)
        || String.IsNullOrWhiteSpace(section.DefaultResponsibleId)
        || String.IsNullOrWhiteSpace(section.DefaultResponsibleEmail));
    }
  }
}
