/*
 * Weather forecast settings for a configuration tool. Init reads server and portal URLs from an
 * XML element, builds the option lists for update interval, temperature unit, wind speed unit and
 * icon set, wraps each list in a grid field, and picks default selections. OnSelectNode puts a
 * portal ID text field and those four list fields into the grid. LoadFromArray and SaveToArray
 * carry the settings as attributes of a single "project" element, and Validate requires the portal
 * ID to have at least eight characters. Init must run before OnSelectNode or SaveToArray, because
 * the fields and selections stay null until then.
 */
using System.IO;
using System.Xml;
using de.welvavia.config_framework;
using de.welvavia.config_net;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace plugin_weatherforecast
{
  /// <summary>
  /// Pairs an interval's display text with its length in minutes.
  /// </summary>
  public class CComboInterval
  {
    private string interval = "1 h";
    private int minutes = 60;

    /// <summary>
    /// Sets only the display text, so minutes keeps its default of 60.
    /// </summary>
    public CComboInterval( string value )
    {
      interval = value;
    }
    /// <summary>
    /// Values outside the seven listed cases keep the text "1 h" but still store their minutes. For
    /// example, 45 shows "1 h" while GetInterval returns "45".
    /// </summary>
    public CComboInterval( int value )
    {
      minutes = value;
      switch( value )
      {
        // Zero minutes is shown as translated "off" text instead of a time.
        case 0: interval = CQConfig.FW.Translate( "#1-3_interval_off" );
          break;
        case 30: interval = "30 min";
          break;
        case 60: interval = "1 h";
          break;
        case 120: interval = "2 h";
          break;
        case 360: interval = "6 h";
          break;
        case 720: interval = "12 h";
          break;
        case 1440: interval = "24 h";
          break;
      }
    }

    public override string ToString()
    {
      return interval;
    }

    /// <summary>
    /// Returns the minutes rather than the display text, for saving. For example, 360 gives "360",
    /// not "6 h".
    /// </summary>
    public string GetInterval()
    {
      return minutes.ToString();
    }
  }

  /// <summary>
  /// The unit symbol is both the text shown in the list and the value that SaveToArray writes.
  /// </summary>
  public class CComboUnit
  {
    private string unit;

    public CComboUnit( string unit )
    {
      this.unit = unit;
    }

    public override string ToString()
    {
      return unit;
    }
  }

  /// <summary>
  /// Name is the stored key. ToString shows a translation looked up from that key, so "s2" uses
  /// "#1-3_iconSet_s2".
  /// </summary>
  public class CComboIconSet
  {
    private string name;

    public string Name
    {
      get
      {
        return name;
      }
    }

    public CComboIconSet( string name )
    {
      this.name = name;
    }

    public override string ToString()
    {
      return CQConfig.FW.Translate( "#1-3_iconSet" + "_" + name );
    }
  }

  public class CConfigWeatherForecast : ILocalizablePlugin
  {
    private List<CComboInterval> intervals = new List<CComboInterval>( 7 );
    private List<CComboUnit> temperatureUnits = new List<CComboUnit>( 2 );
    private List<CComboUnit> windSpeedUnits = new List<CComboUnit>( 5 );
    private List<CComboIconSet> iconSets = new List<CComboIconSet>( 2 );

    private const string serverDefault = "http://weather-portal.example/dienste/wetter.xml";
    private const string portalUrlDefault = "http://weather-portal.example";
    /// <summary>
    /// Anchored only at the start, so any eight or more characters match. Because "." skips
    /// newlines, those eight must come before any line break.
    /// </summary>
    private const string PortalIDPattern = "^.{8,}";

    private string server = serverDefault;
    private string portalUrl = portalUrlDefault;

    private CPluginImageManager imageManager;
    private CComboInterval interval;
    private CComboUnit temperatureUnit;
    private CComboUnit windSpeedUnit;
    private CComboIconSet iconSet;
    
    private CGridFieldList intervalField;
    private CGridFieldList temperatureUnitField;
    private CGridFieldList windSpeedUnitField;
    private CGridFieldList iconSetsField;

    private string portalID;


    

    /// <summary>
    /// The string "Interval" passed with this to the grid field in Init names this property. Rename
    /// both together.
    /// </summary>
    public CComboInterval Interval
    {
      get
      {
        return interval;
      }
      set
      {
        interval = value;
      }
    }

    public CComboUnit TemperatureUnit
    {
      get
      {
        return temperatureUnit;
      }
      set
      {
        temperatureUnit = value;
      }
    }

    public CComboUnit WindSpeedUnit
    {
      get
      {
        return windSpeedUnit;
      }
      set
      {
        windSpeedUnit = value;
      }
    }

    public CComboIconSet IconSet
    {
      get
      {
        return iconSet;
      }
      set
      {
        iconSet = value;
      }
    }

    public string PortalID
    {
      get
      {
        return portalID;
      }
      set
      {
        portalID = value;
      }
    }



    /// <summary>
    /// Supplies no table of localization keys.
    /// </summary>
    public string[,] L10NKeys
    {
      get
      {
        return null;
      }
    }

    public void Init( string defaultLang, XmlReader xml, CPluginImageManager imageManager )
    {
      try
      {
        this.imageManager = imageManager;

        // An empty root element skips the loop, leaving both URLs at their defaults.
        xml.MoveToContent();
        if( !xml.IsEmptyElement )
        {
          // Walks every following node, at any depth. Only elements named "portal" and "server"
          // are used.
          while( xml.Read() )
          {
            if( xml.NodeType == XmlNodeType.Element )
            {
              switch( xml.Name )
              {
                case "portal":
                  // Only the Dratalix brand reads the portal URL from a brand-suffixed attribute.
                  // Other brands use translated text. A missing attribute replaces the default
                  // with null.
                  switch( CQCSystem.BrandID )
                  {
                    case FlexPortalId.Dratalix:
                      portalUrl = xml.GetAttribute( "url" + CQCSystem.BrandID );
                      break;
                    default:
                      portalUrl = CQConfig.FW.Translate( "#1-3_portalURL" );
                      break;
                  }
                  break;
                case "server":
                  // The attribute name is "url" plus the brand ID, so each brand can list its own
                  // server.
                  server = xml.GetAttribute( "url" + CQCSystem.BrandID );
                  break;
              }
            }
          }
        }

        // The defaults below pick items by index, so this order matters. Index 2 is 60 minutes.
        intervals.Add( new CComboInterval( 0 ) );
        intervals.Add( new CComboInterval( 30 ) );
        intervals.Add( new CComboInterval( 60 ) );
        intervals.Add( new CComboInterval( 120 ) );
        intervals.Add( new CComboInterval( 360 ) );
        intervals.Add( new CComboInterval( 720 ) );
        intervals.Add( new CComboInterval( 1440 ) );

        temperatureUnits.Add( new CComboUnit( "\u00B0C" ) );
        temperatureUnits.Add( new CComboUnit( "\u00B0F" ) );

        windSpeedUnits.Add( new CComboUnit( "km/h" ) );
        windSpeedUnits.Add( new CComboUnit( "mph" ) );
        windSpeedUnits.Add( new CComboUnit( "Bft" ) );
        windSpeedUnits.Add( new CComboUnit( "m/s" ) );
        windSpeedUnits.Add( new CComboUnit( "kn" ) );

        iconSets.Add( new CComboIconSet( "s1" ) );
        iconSets.Add( new CComboIconSet( "s2" ) );
        
        // Fields 301 to 304 are created once and reused. Field 300 is built in OnSelectNode.
        intervalField = new CGridFieldList( 301, CQConfig.FW.Translate( "#1-3_interval" ), CQConfig.FW.Translate( "#1-3_interval_info" ),
                                            intervals.ToArray(), this, "Interval" );
        temperatureUnitField = new CGridFieldList( 302, CQConfig.FW.Translate( "#1-3_temperatureUnit" ), CQConfig.FW.Translate( "#1-3_temperatureUnit_info" ),
                                                   temperatureUnits.ToArray(), this, "TemperatureUnit" );
        windSpeedUnitField = new CGridFieldList( 303, CQConfig.FW.Translate( "#1-3_windSpeedUnit" ), CQConfig.FW.Translate( "#1-3_windSpeedUnit_info" ),
                                                 windSpeedUnits.ToArray(), this, "WindSpeedUnit" );
        iconSetsField = new CGridFieldList( 304, CQConfig.FW.Translate( "#1-3_iconSet" ), CQConfig.FW.Translate( "#1-3_iconSet_info" ),
                                            iconSets.ToArray(), this, "IconSet" );

        // Defaults are 60 minutes, °C, km/h and icon set "s2".
        interval = intervals[ 2 ];
        temperatureUnit = temperatureUnits[ 0 ];
        windSpeedUnit = windSpeedUnits[ 0 ];
        iconSet = iconSets[ 1 ];
      }
      catch( Exception ex )
      {
        // After an exception, anything later in the try block stays unset, including the default
        // selections.
        CQConfig.FW.LogError( "Init: " + ex.Message );
      }
    }

    public void OnSelectNode( CGridFields fields )
    {
      // The portal ID field is rebuilt on every call, with the portal URL added on a new line
      // under its info text.
      fields.Fields.Add( new CGridFieldStandard( 300, CQConfig.FW.Translate( "#1-3_portalID" ), CQConfig.FW.Translate( "#1-3_portalID_info" ) + Environment.NewLine + portalUrl, this, "PortalID" ) );
      fields.Fields.Add( intervalField );
      fields.Fields.Add( temperatureUnitField );
      fields.Fields.Add( windSpeedUnitField );
      fields.Fields.Add( iconSetsField );
    }

    public void OnItemChanged( CHsBase item, ItemChangedTypes type )
    {
    }

    public CPluginListItems GetChilds()
    {
      return new CPluginListItems() { Sort = false };
    }

    public void OnSelectChild( CPluginListItem child, CGridFields fields )
    {
    }

    public CPluginListItem CreateChild()
    {
      return null;
    }

    /// <summary>
    /// Returns false whether or not a child is given.
    /// </summary>
    public bool DeleteChild( CPluginListItem child )
    {
      if( child != null )
      {
        return false;
      }
      return false;
    }

    public void GetLinks( ref List<CPluginLink> links )
    {
    }

    /// <summary>
    /// Null data leaves the current settings unchanged. Only attributes on the root element are
    /// read. The server and portalUrl values that SaveToArray writes are not read back, so they
    /// always come from Init.
    /// </summary>
    public void LoadFromArray( byte[] data )
    {
      if( data != null )
      {
        try
        {
          using( XmlReader r = XmlReader.Create( new MemoryStream( data ) ) )
          {
            r.MoveToContent();
            PortalID = r.GetAttribute( "portalID" );
            int interval = 0;
            // A missing or non-numeric value leaves 0, which means "off".
            int.TryParse( r.GetAttribute( "interval" ), out interval );
            Interval = new CComboInterval( interval );
            // Missing attributes fall back to °C, km/h and "s1". Note that "s1" differs from
            // Init's default of "s2".
            TemperatureUnit = new CComboUnit( r.GetAttribute( "temperatureUnit" ) ?? "\u00B0C" );
            WindSpeedUnit = new CComboUnit( r.GetAttribute( "windSpeedUnit" ) ?? "km/h" );
            IconSet = new CComboIconSet( r.GetAttribute( "iconSet" ) ?? "s1" );
          }
        }
        catch( Exception ex )
        {
          CQConfig.FW.LogError( "LoadFromArray: " + ex.Message );
        }
      }
    }

    /// <summary>
    /// Writes one "project" element with seven attributes: the interval as minutes, the units as
    /// symbols and the icon set as its key.
    /// </summary>
    public void SaveToArray( out byte[] data )
    {
      try
      {
        using( MemoryStream stream = new MemoryStream() )
        {
          using( XmlWriter w = XmlWriter.Create( stream ) )
          {
            w.WriteStartElement( "project" );
            w.WriteAttributeString( "server", server );
            w.WriteAttributeString( "portalUrl", portalUrl );
            w.WriteAttributeString( "portalID", PortalID );
            w.WriteAttributeString( "interval", Interval.GetInterval() );
            w.WriteAttributeString( "temperatureUnit", TemperatureUnit.ToString() );
            w.WriteAttributeString( "windSpeedUnit", WindSpeedUnit.ToString() );
            w.WriteAttributeString( "iconSet", IconSet.Name );

            w.WriteEndElement();
            w.Flush();
          }
          // The bytes are taken after the writer's using block, so the writer has already been
          // disposed.
          data = stream.ToArray();
        }
      }
      catch( Exception ex )
      {
        CQConfig.FW.LogError( "SaveToArray: " + ex.Message );
        // Any failure, such as a selection still being null before Init, yields null data.
        data = null;
      }
    }

    /// <summary>
    /// Fails for a null, empty or too-short ID. For example, "abc1234" (7 characters) fails and
    /// "abcd1234" passes. On failure, one error item is logged with the translated label, "?" and
    /// the current value.
    /// </summary>
    public bool Validate( ref List<CPluginErrorItem> errors )
    {
      bool success = !String.IsNullOrEmpty( PortalID ) &&
                     Regex.IsMatch( PortalID, PortalIDPattern, RegexOptions.Compiled );

      if( !success )
      {
        CPluginErrorItem.Log( errors, EPluginErrorMsgType.Error, GetType(), CQConfig.FW.Translate( "#1-3_portalID" ) + ": " + CQConfig.FW.Translate( "#item.missingIdentifier" ), "?", PortalID );
      }

      return success;
    }

    public void Free()
    {

    }

    public bool CanAddChilds()
    {
      return false;
    }

    public bool CanDeleteChilds()
    {
      return false;
    }

    public bool CanMoveChilds()
    {
      return false;
    }

    public void MoveChildUp( CPluginListItem child )
    {
    }

    public void MoveChildDown( CPluginListItem child )
    {
    }

    public void OnGridChanged()
    {

    }

    /// <summary>
    /// The help page is given as a relative path.
    /// </summary>
    public string GetHelpTopic()
    {
      return "html/index.htm";
    }

    public bool CanDrop( DragDropDestination destination, CHsBase item, int fieldID )
    {
      return false;
    }

    public void DropOverGrid( CHsBase item, int fieldID )
    {
    }

    public CPluginListItem DropOverList( CHsBase item )
    {
      return null;
    }
  }
}
