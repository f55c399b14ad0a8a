/*
 * Keeps one named section of an XML settings file in memory as string key/value pairs and hands
 * them out as string, int, bool or Color values, each with a fallback from the caller. The
 * constructor loads the section at once. It reads from the common application data folder, or from
 * a file beside the executable if only that one exists, and creates an empty file when neither
 * exists. The setters change only the in-memory table. SaveSetting then writes every entry to the
 * common-data file, so values first read from the executable's folder move there on the first
 * save. The file holds a Configuration root, one element per section, and add elements with key
 * and value attributes.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Xml;

namespace Collector
{
  public class MANICAClientUtil
  {
    private const string CONFIG_NAME = "client.config";
    /// <summary>
    /// Holds every key and value as a string; it is filled by LoadSetting and changed only by the
    /// setters.
    /// </summary>
    private Hashtable _settingTable = null;
    private string _section = "";

    public MANICAClientUtil(string section)
    {
      _section = section;
      LoadSetting();
    }

    public string GetStrValue(string key, string def)
    {
      string val = GetConfigValue(key);
      // A stored empty value counts as missing, so the default is returned for it too.
      if (val.Equals(""))
        return def;
      return val;
    }

    public int GetIntValue(string key, int def)
    {
      int val;
      // A missing key yields an empty string, which fails TryParse, so the default comes back;
      // text such as "12a" also gives the default.
      if (int.TryParse(GetConfigValue(key), out val))
        return val;
      return def;
    }

    public bool GetBoolValue(string key, bool def)
    {
      string val = GetConfigValue(key).ToUpper();
      // The comparison ignores case: "true", "True" and "TRUE" all give true, and any other text,
      // including empty, gives the default.
      if(val == "TRUE" || val == "FALSE")
        return val == "TRUE";
      return def;
    }

    public Color GetColorValue(string key, Color def)
    {
      Color color = def;
      // Expects "R,G,B" with each part from 0 to 255, e.g. "255,128,0"; a wrong part count or any
      // part out of range keeps the default.
      string[] val = GetConfigValue(key).Split(',');
      int temp;
      if (val.Length == 3 &&
        int.TryParse(val[0], out temp) && 0 <= temp && temp <= 255 &&
        int.TryParse(val[1], out temp) && 0 <= temp && temp <= 255 &&
        int.TryParse(val[2], out temp) && 0 <= temp && temp <= 255)
        color = Color.FromArgb(int.Parse(val[0]),int.Parse(val[1]),int.Parse(val[2]));
      return color;
    }

    public void SetConfigValue(string key, string val)
    {
      // Only memory changes here; nothing reaches disk until SaveSetting.
      if (_settingTable.ContainsKey(key))
      {
        _settingTable[key] = val;
      }
      else
      {
        _settingTable.Add(key, val);
      }
    }

    public void SetConfigBoolValue(string key, bool val)
    {
      // Writes "True" or "False", which GetBoolValue reads back without regard to case.
      if (val == true)
        SetConfigValue(key, "True");
      else
        SetConfigValue(key, "False");
    }

    public void SetConfigColorValue(string key, Color val)
    {
      // The D format writes plain decimals, e.g. R=255, G=165, B=0 becomes "255,165,0", the form
      // GetColorValue parses; alpha is not stored.
      SetConfigValue(key, string.Format("{0:D},{1:D},{2:D}", val.R, val.G, val.B));
    }

    public string GetConfigValue(string key)
    {
      // Returns an empty string rather than null for a missing key; the typed getters rely on
      // this.
      return _settingTable.ContainsKey(key) ? _settingTable[key].ToString() : "";
    }

    private string GetOldConfigFilePath()
    {
      // CodeBase is a URI, so LocalPath turns it into a file-system path before the directory is
      // taken.
      Uri uri = new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
      return Path.Combine(Path.GetDirectoryName(uri.LocalPath), CONFIG_NAME);
    }

    private string GetConfigFilePath()
    {
      return Path.Combine(Program.GetFileSystemPath(Environment.SpecialFolder.CommonApplicationData), CONFIG_NAME);
    }

    private void LoadSetting()
    {
      if (_settingTable == null || _settingTable.Count == 0)
      {
        _settingTable = new Hashtable();

        string configFilePath = GetConfigFilePath();
        // The executable's folder is tried only when the common-data file is absent.
        if (!File.Exists(configFilePath))
        {
          string oldConfigFilePath = GetOldConfigFilePath();
          if (File.Exists(oldConfigFilePath))
            configFilePath = oldConfigFilePath;
        }
        if (!File.Exists(configFilePath))
        {
          CreateConfigFile(configFilePath);
        }
        if (File.Exists(configFilePath))
        {
          XmlDocument doc = new XmlDocument();
          doc.Load(configFilePath);
          // The file must have a Configuration root. A section it does not hold yet loads empty.
          // Each key may appear only once, because Hashtable.Add throws on a repeated key.
          foreach (XmlNode node in doc["Configuration"][_section] ?? doc.CreateElement(_section))
          {
            if (node.Name == "add")
            {
              // An add element without a key or value attribute makes this line throw, because
              // GetNamedItem then returns null.
              _settingTable.Add(node.Attributes.GetNamedItem("key").Value, node.Attributes.GetNamedItem("value").Value);
            }
          }
        }
      }
    }

    private void CreateConfigFile(string appConfigPath)
    {
      XmlTextWriter writer = null;
      try
      {
        // CreateText creates the file or overwrites it; closing the writer also closes the
        // underlying stream.
        writer = new XmlTextWriter(File.CreateText(appConfigPath));
        writer.WriteStartDocument();
        writer.WriteStartElement("Configuration");
        writer.WriteStartElement(_section);
        writer.WriteEndElement();
        writer.WriteEndElement();
        writer.WriteEndDocument();
      }
      finally
      {
        if (writer != null)
          writer.Close();
      }
    }

    public void SaveSetting()
    {
      // The enumerator is taken before the file is read, so the table must not change until the
      // loop below ends.
      IDictionaryEnumerator ienum = _settingTable.GetEnumerator();

      Hashtable addList = new Hashtable();
      string configFilePath = GetConfigFilePath();
      if (!File.Exists(configFilePath))
      {
        CreateConfigFile(configFilePath);
      }
      if (File.Exists(configFilePath))
      {
        XmlDocument doc = new XmlDocument();
        doc.Load(configFilePath);
        // The section is added when the file exists but lacks it, e.g. a file created for another
        // section.
        if (doc["Configuration"][_section] == null)
          doc["Configuration"].AppendChild(doc.CreateElement(_section));

        while (ienum.MoveNext())
        {
          bool append = false;
          // Each key scans all elements of the section, so the work grows with keys times
          // elements.
          foreach (XmlNode node in doc["Configuration"][_section])
          {
            if (node.Name == "add")
            {
              if (node.Attributes.GetNamedItem("key").Value.ToString().Equals(ienum.Key.ToString()) == true)
              {
                node.Attributes.GetNamedItem("value").Value = ienum.Value.ToString();
                append = true;
                break;
              }
            }
          }
          if(append == false)
            addList.Add(ienum.Key.ToString(), ienum.Value.ToString());
        }

        ienum = addList.GetEnumerator();
        while (ienum.MoveNext())
        {
          XmlElement node = doc.CreateElement("add");
          node.SetAttribute("key", ienum.Key.ToString());
          node.SetAttribute("value", ienum.Value.ToString());
          doc["Configuration"][_section].AppendChild(node);
        }

        // Save rewrites the whole file, keeping the other sections as they were loaded.
        doc.Save(configFilePath);
      }
    }

  }
}
