/*
 * Builds LicenseSettings from the licensing configuration section, starting from the parent
 * section's settings when one is passed in. Attributes on the section element set the shared
 * folder, connect timeout and trial switch. Child elements then set a proxy or add serial numbers.
 * Serial numbers come from a literal value, from the default value of a registry key named by a
 * "registry:" value, or from every matching value under a registry key. Unknown attributes or
 * element names, and malformed numbers or booleans, raise ConfigurationErrorsException pointing at
 * the offending XML.
 */
namespace Zenvatra.MatrixLibrary.Licensing
{
    using System;
    using System.Configuration;
    using System.Xml;
    using Microsoft.Win32;

    internal sealed class LicensingSectionHandler : IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, XmlNode section)
        {
            // Settings are layered: a LicenseSettings parent is used as the starting point, while
            // a null or other-typed parent starts from fresh defaults.
            LicenseSettings configParent;
            if (parent is LicenseSettings)
            {
                configParent = (LicenseSettings)parent;
            }
            else
            {
                configParent = new LicenseSettings();
            }

            LicenseSettings config = configParent;
            // With no section element the inherited or default settings are returned as they are.
            if (section == null)
            {
                return config;
            }

            // Each section attribute is handled in document order, so a later one overrides
            // earlier state only through these property setters.
            foreach (XmlAttribute attr in section.Attributes)
            {
                switch (attr.LocalName)
                {
                    case "sharedFolder":
                        config.SharedFolder = attr.Value;
                        continue;
                    case "serverConnectTimeout":
                        try
                        {
                            // Surrounding whitespace is trimmed first, so " 30 " parses as 30; a
                            // non-numeric value is turned into a configuration error.
                            config.ServerConnectTimeout = XmlConvert.ToInt32(attr.Value.Trim());
                        }
                        catch (FormatException e)
                        {
                            throw new ConfigurationErrorsException(
                                ResourceText.Format("E_InvalidConfigurationValue", attr.Value, "serverConnectTimeout", "True, False"),
                                e,
                                section
                                );
                        }
                        continue;
                    case "disableTrials":
                        try
                        {
                            // XmlConvert.ToBoolean follows XML Schema rules and accepts "true",
                            // "false", "1" and "0" in lower case only; anything else becomes a
                            // configuration error.
                            config.DisableTrials = XmlConvert.ToBoolean(attr.Value.Trim());
                        }
                        catch (FormatException e)
                        {
                            throw new ConfigurationErrorsException(
                                ResourceText.Format("E_InvalidConfigurationValue", attr.Value, "disableTrials", "True, False"),
                                e,
                                section
                                );
                        }
                        continue;
                    default:
                        // Any attribute name not handled above rejects the whole section.
                        throw new ConfigurationErrorsException(
                            ResourceText.Format(
                                "E_UnknownConfigurationAttribute",
                                attr.LocalName,
                                "licensing"
                                ),
                            section
                            );
                }
            }

            // Only element children are processed; comments, whitespace and text nodes are
            // ignored.
            foreach (XmlNode node in section.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    // The proxy element is matched on its qualified Name, while serialNumber below
                    // is matched on LocalName, so a prefixed proxy element falls through to the
                    // invalid-tag error.
                    if (node.Name == "proxy")
                    {
                        // Every proxy attribute is optional; any that is absent stays null and is
                        // passed to CreateProxy as null.
                        string username = null;
                        string domain = null;
                        string password = null;
                        string address = null;
                        foreach (XmlAttribute attr in node.Attributes)
                        {
                            switch (attr.LocalName)
                            {
                                case "username":
                                    if (attr.Value != null)
                                    {
                                        username = attr.Value.Trim();
                                    }
                                    continue;

                                case "password":
                                    if (attr.Value != null)
                                    {
                                        password = attr.Value.Trim();
                                    }
                                    continue;

                                case "domain":
                                    if (attr.Value != null)
                                    {
                                        domain = attr.Value.Trim();
                                    }
                                    continue;
                                case "address":
                                    if (attr.Value != null)
                                    {
                                        address = attr.Value.Trim();
                                    }
                                    continue;
                                default:
                                    // An unrecognised proxy attribute rejects the whole section.
                                    throw new ConfigurationErrorsException(
                                        ResourceText.Format(
                                            "E_UnknownConfigurationAttribute",
                                            attr.LocalName,
                                            "proxy"
                                            ),
                                        section
                                        );
                            }
                        }
                        // When a username is given without a domain attribute, SplitUserName may
                        // derive both parts from the username; an explicit domain leaves the
                        // username untouched.
                        if (domain == null && username != null)
                        {
                            LicenseHelper.SplitUserName(
                                username,
                                out username,
                                out domain
                                );
                        }
                        // Each proxy element replaces the previous setting, so with several proxy
                        // elements the last one wins.
                        config.Proxy = LicenseHelper.CreateProxy(
                            address,
                            username,
                            password,
                            domain
                            );
                    }
                    else if (node.LocalName == "serialNumber")
                    {
                        // Two forms are allowed: application with value, or registry with an
                        // optional application used as a name prefix filter.
                        string appName = null;
                        string value = null;
                        string registry = null;
                        foreach (XmlAttribute attr in node.Attributes)
                        {
                            switch (attr.LocalName)
                            {
                                case "application":
                                    // Unlike value and registry, the application name is trimmed.
                                    appName = attr.Value.Trim();
                                    continue;

                                case "value":
                                    // value and registry exclude each other; the check is made on
                                    // whichever arrives second, so attribute order does not
                                    // matter.
                                    if (registry != null)
                                    {
                                        throw new ConfigurationErrorsException(
                                            ResourceText.Format(
                                                "E_ConfigurationCannotUseAnd",
                                                attr.LocalName,
                                                "registry",
                                                "serialNumber"
                                                ),
                                            section
                                            );
                                    }
                                    value = attr.Value;
                                    continue;

                                case "registry":
                                    if (value != null)
                                    {
                                        throw new ConfigurationErrorsException(
                                            ResourceText.Format(
                                                "E_ConfigurationCannotUseAnd",
                                                attr.LocalName,
                                                "value",
                                                "serialNumber"
                                                ),
                                            section
                                            );
                                    }
                                    registry = attr.Value;
                                    continue;
                                default:
                                    throw new ConfigurationErrorsException(
                                        ResourceText.Format(
                                            "E_UnknownConfigurationAttribute",
                                            attr.LocalName,
                                            "SerialNumber"
                                            ),
                                        section
                                        );
                            }
                        }

                        // Without registry the application attribute is required; with registry it
                        // may be omitted to take every value under the key.
                        if (appName == null && registry == null)
                        {
                            throw new ConfigurationErrorsException(
                                ResourceText.Format(
                                    "E_MissingConfigurationAttribute",
                                    "application",
                                    "serialNumber"
                                    ),
                                node
                                );
                        }

                        // After these two checks, either registry is set or both appName and value
                        // are set, so value is non-null when the literal branches below run.
                        if (appName != null && value == null && registry == null)
                        {
                            throw new ConfigurationErrorsException(
                                ResourceText.Format(
                                    "E_MissingConfigurationAttribute",
                                    "value",
                                    "serialNumber"
                                    ),
                                node
                                );
                        }

                        try
                        {
                            if (registry != null)
                            {
                                RegistryKey baseKey = LicenseHelper.OpenRegistryKey(registry, false);
                                try
                                {
                                    if (baseKey != null)
                                    {
                                        // Value names are matched by case-insensitive prefix, e.g.
                                        // appName "Viewer" matches "Viewer" and "viewer:2" but not
                                        // "View"; a null appName matches every name.
                                        foreach (string name in baseKey.GetValueNames())
                                        {
                                            if (appName == null || string.Compare(name, 0, appName, 0, appName.Length, true) == 0)
                                            {
                                                // Values that are not strings, such as DWORD
                                                // entries, are skipped.
                                                string val = baseKey.GetValue(name) as string;
                                                if (val != null)
                                                {
                                                    // Text before the first colon is the application
                                                    // key, so "Viewer:2" is stored under "Viewer"; this
                                                    // lets one application have several registry
                                                    // entries.
                                                    int j = name.IndexOf(':');
                                                    if (j == -1)
                                                    {
                                                        config.SerialNumbers.Add(name, val);
                                                    }
                                                    else
                                                    {
                                                        config.SerialNumbers.Add(name.Substring(0, j), val);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                finally
                                {
                                    // The key is closed in finally so it is released even when
                                    // adding a serial number throws.
                                    if (baseKey != null)
                                    {
                                        baseKey.Close();
                                        baseKey = null;
                                    }
                                }

                                // Skips the literal-value handling below, because registry and
                                // value never occur together.
                                continue;
                            }
                            else if (value.StartsWith("registry:"))
                            {
                                // The whole "registry:..." string, prefix included, is handed to
                                // OpenRegistryKey, and the key's default (unnamed) value becomes
                                // the serial number.
                                RegistryKey baseKey = LicenseHelper.OpenRegistryKey(value, false);
                                try
                                {
                                    if (baseKey != null)
                                    {
                                        value = baseKey.GetValue(null) as string;
                                    }
                                    else
                                    {
                                        // A missing key leaves value null, so nothing is added
                                        // instead of raising an error.
                                        value = null;
                                    }
                                }
                                finally
                                {
                                    if (baseKey != null)
                                    {
                                        baseKey.Close();
                                        baseKey = null;
                                    }
                                }
                                if (value != null)
                                {
                                    config.SerialNumbers.Add(appName, value);
                                }
                            }
                            else
                            {
                                // A literal value is stored exactly as written, without trimming.
                                config.SerialNumbers.Add(appName, value);
                            }
                            continue;
                        }
                        catch (ConfigurationException) { throw; }
                        catch (Exception e)
                        {
                            // Configuration errors raised inside the try pass through unchanged
                            // via the preceding catch, since ConfigurationErrorsException derives
                            // from ConfigurationException; registry and other failures are wrapped
                            // here with the section as context.
                            throw new ConfigurationErrorsException(
                                ResourceText.Format("E_ConfigurationUnexpected"),
                                e,
                                section
                                );
                        }
                    }
                    else
                    {
                        // Any element other than proxy or serialNumber rejects the configuration,
                        // reported against that element.
                        throw new ConfigurationErrorsException(
                            ResourceText.Format(
                                "E_InvalidConfigurationTag",
                                node.Name
                                ),
                            node
                            );
                    }
                }
            }
            // Returns the settings object that every attribute and child element above was applied
            // to.
            return config;
        }
    }
}
