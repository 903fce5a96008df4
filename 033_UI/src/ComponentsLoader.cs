/*
 * Loads UI component definitions from a zip stream into ComponentFactory. Each ".xaml" file whose
 * name ends in ".styles.xaml" is merged as styles. Every other ".xaml" file is stored under its
 * path with the extension removed and slashes turned into dots. Only InvalidCastException and
 * ZipException are caught and logged; other exceptions reach the caller.
 */
using dalnetix.UI.Components;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.IO;
using System.Xml;

namespace dalnetix
{
  public static class ComponentsLoader
  {
    public static void LoadContent(Stream stream)
    {
      try
      {
        using (var zipFile = new ZipFile(stream))
        {
          foreach (ZipEntry entry in zipFile)
          {
            if (entry.IsFile && entry.Name.EndsWith(".xaml"))
            {
              using (var reader = XmlReader.Create(zipFile.GetInputStream(entry)))
              {
                if (entry.Name.EndsWith(".styles.xaml"))
                {
                  ComponentFactory.MergeStyle(reader);
                }
                else
                {
                  // For example, "panels/main.xaml" is stored as "panels.main"; every ".xaml"
                  // occurrence in the name is removed.
                  String name = entry.Name.Replace(".xaml", null).Replace('/', '.');
                  ComponentFactory.Store(name, reader);
                }
              }
            }
          }
        }
      }
      catch (InvalidCastException e)
      {
        CLog.logError(typeof(ComponentsLoader).FullName, e);
      }
      catch (ZipException e)
      {
        CLog.logError(typeof(ComponentsLoader).FullName, e);
      }
    }
  }
}
