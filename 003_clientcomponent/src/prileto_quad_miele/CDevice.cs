using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Threading;
using dalnetix;
using Selsatia.QuadClient.Framework.Tool;
using Selsatia.QuadClient.Framework.UI;
using Selsatia.QuadClient.Plugins.Miele.Core;

namespace prileto_quad_miele
{
   /// <summary>
   /// Klasse zum verwalten einer Kachel
   /// </summary>
   internal class CDevice : Canvas
   {
      #region Constant field(s)

      /// <summary>
      /// Die ID des Standardsymbols
      /// </summary>
      private const byte defaultIconID = 0;

      #endregion


      #region Instance field(s)

      /// <summary>
      /// Die Initialisierungszusammenfassung
      /// </summary>
      private CDeviceData data;
      /// <summary>
      /// Das Symbol
      /// </summary>
      private CIconVector icon;

      /// <summary>
      /// Der Überlagerungssymboloberfläche
      /// </summary>
      private CIconVector bubble;

      /// <summary>
      /// Die Beschriftung
      /// </summary>
      private CText caption;

      /// <summary>
      /// Der Raum
      /// </summary>
      private CText room;

      /// <summary>
      /// Die Benachrichtigung
      /// </summary>
      private CText notification;

      /// <summary>
      /// Der zweite Schlüssel
      /// </summary>
      private CText key2;

      /// <summary>
      /// Der dritte Schlüssel
      /// </summary>
      private CText key3;

      /// <summary>
      /// Der erste Wert
      /// </summary>
      private CText value1;

      /// <summary>
      /// Der zweite Wert
      /// </summary>
      private CText value2;

      /// <summary>
      /// Der dritte Wert
      /// </summary>
      private CText value3;

      /// <summary>
      /// Der Bereich
      /// </summary>
      private CButton area;

      #endregion


      #region Utility method(s)

      /// <summary>
      /// Ermittelt den Icon-Dateinamen anhand der übergebenen ID
      /// </summary>
      /// <returns>Der Icon-Dateiname</returns>
      /// <param name="icons">Die Liste der vorhandenen Icons</param>
      /// <param name="id">Die ID zur Zuordnung der Dateinamens</param>
      internal static string LoadIcon(IDictionary<int, string> icons, int id)
      {
         // An unknown ID falls back to entry 0. If that entry is also missing, the indexer throws
         // KeyNotFoundException.
         string result = null;
         return icons.TryGetValue(id, out result) ? result : icons[defaultIconID];
      }

      /// <summary>
      /// Ermittelt den Icon-Dateinamen anhand der übergebenen Geräteklasse
      /// </summary>
      /// <returns>Der Icon-Dateiname</returns>
      /// <param name="deviceClass">Die Geräteklasse zur Zuordnung der Dateinamens</param>
      internal static string LoadIcon(DeviceClass deviceClass)
      {
         // The class value is narrowed to short and then widened to int for the lookup.
         return LoadIcon(CDeviceData.Icons, (short)deviceClass);
      }

      /// <summary>
      /// Ermittelt den Bubble-Dateinamen anhand des übergebenen Gerätezustands
      /// </summary>
      /// <returns>Der Bubble-Dateiname</returns>
      /// <param name="deviceState">Der Gerätezustand zur Zuordnung der Dateinamens</param>
      internal static string LoadBubble(DeviceState deviceState)
      {
         return LoadIcon(CDeviceData.Bubbles, (int)deviceState);
      }

      /// <summary>
      /// Ermittelt den Bubble-Dateinamen anhand des übergebenen Geräts
      /// </summary>
      /// <returns>Der Bubble-Dateiname</returns>
      /// <param name="device">Das Gerät zur Zuordnung des Dateinamens</param>
      internal static string LoadBubble(Device device)
      {
         string result = null;
         // A class-specific bubble wins; its key is the class and state names joined by a dot.
         // Otherwise the generic bubble for the state is used.
         string key = device.Class + "." + device.State;
         return CDeviceData.ClassBubbles.TryGetValue(key, out result) ? result : LoadIcon(CDeviceData.Bubbles, (int)device.State);
      }

      /// <summary>
      /// Ermittelt die Daten für den Icon-Overlay anhand des übergebenen Schlüssels
      /// </summary>
      /// <returns>Die Liste der Daten</returns>
      /// <param name="key">Der Link zur Zuordnung der Daten</param>
      internal static byte[] LoadState(string key)
      {
         byte[] result = null;
         // Keys without an entry fall back to the "*.*" entry, which must exist or the indexer
         // throws.
         return CDeviceData.States.TryGetValue(key, out result) ? result : CDeviceData.States["*.*"];
      }

      #endregion


      #region Initialization

      /// <summary>
      /// Erstellt eine Instanz der Klasse
      /// </summary>
      /// <param name="data">Die Initialisierungszusammenfassung</param>
      public CDevice(CDeviceData data)
      {
         // Only stores the data; Run creates the elements.
         this.data = data;
      }

      #endregion


      #region Instance method(s)

      /// <summary>
      /// Initialisiert die Instanz
      /// </summary>
      /// <param name="onClick">Der Delegatbehandler bei Tastendruck</param>
      /// <param name="key">Der Schlüssel der Kachel</param>
      public void Run(CButton.DelegateOnClickKey onClick, int key)
      {
         // Every element is optional and is created only when its data exists. An exception is
         // logged, and elements created before it stay assigned.
         try
         {
            #region Icon

            if (data.IconData != null)
            {
               icon = new CIconVector(data.IconData);
               icon.run(this);
            }

            #endregion

            #region Bubble

            if (data.BubbleData != null)
            {
               // The bubble must be created before the notification, because the pulser receives
               // it; without bubble data the pulser gets null.
               bubble = new CIconVector(data.BubbleData);
               bubble.run(this);
            }

            #endregion

            #region Caption

            if (data.CaptionData != null)
            {
               caption = new CText(data.CaptionData);
               caption.run(this);
            }

            #endregion

            #region Room

            if (data.RoomData != null)
            {
               room = new CText(data.RoomData);
               room.run(this);
            }

            #endregion

            #region Notification

            if (data.NotificationData != null)
            {
               notification = new CText(data.NotificationData);
               // The pulser exists only when notification data does.
               NotificationPulser = NotificationPulser.Create(bubble, notification, CQuadMiele.NotificationDisplayPulse);
               notification.run(this);
            }

            #endregion

            #region Key2

            if (data.Key2Data != null)
            {
               key2 = new CText(data.Key2Data);
               key2.run(this);
            }

            #endregion

            #region Key3

            if (data.Key3Data != null)
            {
               key3 = new CText(data.Key3Data);
               key3.run(this);
            }

            #endregion

            #region Value1

            if (data.Value1Data != null)
            {
               value1 = new CText(data.Value1Data);
               value1.run(this);
            }

            #endregion

            #region Value2

            if (data.Value2Data != null)
            {
               value2 = new CText(data.Value2Data);
               value2.run(this);
            }

            #endregion

            #region Value3

            if (data.Value3Data != null)
            {
               value3 = new CText(data.Value3Data);
               value3.run(this);
            }

            #endregion

            #region Area

            if (data.AreaData != null)
            {
               area = new CButton(data.AreaData);
               area.run(this, onClick, key);
            }

            #endregion
         }
         catch (Exception e)
         {
            CLog.logError(GetType().FullName, e);
         }
      }

      /// <summary>
      /// Beendet die Instanz
      /// </summary>
      public void Clear()
      {
         try
         {
            // The pulser is stopped before the bubble and notification are released.
            if (NotificationPulser != null)
               NotificationPulser.Stop();

            #region Icon

            if (icon != null)
            {
               icon.clear();
               // Fields are set to null so that Clear can run again and Run can rebuild the tile.
               icon = null;
            }

            #endregion

            #region Bubble

            if (bubble != null)
            {
               bubble.clear();
               bubble = null;
            }

            #endregion

            #region Caption

            if (caption != null)
            {
               caption.clear();
               caption = null;
            }

            #endregion

            #region Room

            if (room != null)
            {
               room.clear();
               room = null;
            }

            #endregion

            #region Notification

            if (notification != null)
            {
               notification.clear();
               notification = null;
            }

            #endregion

            #region Key2

            if (key2 != null)
            {
               key2.clear();
               key2 = null;
            }

            #endregion

            #region Key3

            if (key3 != null)
            {
               key3.clear();
               key3 = null;
            }

            #endregion

            #region Value1

            if (value1 != null)
            {
               value1.clear();
               value1 = null;
            }

            #endregion

            #region Value2

            if (value2 != null)
            {
               value2.clear();
               value2 = null;
            }

            #endregion

            #region Value3

            if (value3 != null)
            {
               value3.clear();
               value3 = null;
            }

            #endregion

            #region Area

            if (area != null)
            {
               area.clear();
               area = null;
            }

            #endregion
         }
         catch (Exception e)
         {
            CLog.logError(GetType().FullName, e);
         }
      }

      /// <summary>
      /// Lädt und aktualisiert die Icons und die Beschriftungen anhand des übergebenen
      /// Geräts
      /// </summary>
      /// <param name="device">Das Gerät</param>
      internal void Load(Device device)
      {
         // The whole update is skipped until Run has created a caption.
         if (caption != null)
         {
            // AdditionalName takes precedence; Name is used only when AdditionalName is null or
            // empty.
            caption._text = string.IsNullOrEmpty(device.AdditionalName) ? device.Name : device.AdditionalName;
            icon._icon = LoadIcon(device.Class);
            bubble._icon = LoadBubble(device);
            // All texts are emptied and hidden first, so values from a previously loaded device do
            // not remain.
            CCanvasUtils.ClearContent(room, key2, key3, value1, value2, value3);

            // Without a room, the room text stays hidden.
            if (device.Room != null)
               room.SetContent(device.Room.Name);

            int index = 1;

            foreach (DeviceInformation information in device.Informations)
            {
               // The first entry fills only value1, since there is no first key text. The second
               // and third entries fill key and value, and further entries are ignored.
               switch (index++)
               {
                  case 1:
                     value1.SetContent(information.Value);
                     break;
                  case 2:
                     key2.SetContent(information.Key);
                     value2.SetContent(information.Value);
                     break;
                  case 3:
                     key3.SetContent(information.Key);
                     value3.SetContent(information.Value);
                     break;
               }
            }
         }
      }

      #endregion


      #region Instance propert(y/ies)

      internal int Index
      {
         get;
         set;
      }

      internal CText Notification
      {
         get { return notification; }
         set { notification = value; }
      }

      /// <summary>
      /// Null when Run got no notification data.
      /// </summary>
      internal NotificationPulser NotificationPulser
      {
         get;
         private set;
      }

      #endregion
   }
}
