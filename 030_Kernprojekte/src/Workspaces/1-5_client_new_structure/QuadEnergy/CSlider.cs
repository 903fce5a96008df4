/*
 * Draws a level bar inside a Canvas: a background icon, one of three coloured foreground icons
 * chosen by State, and a text with the value and unit. run creates the icons and the text from
 * CSliderData but shows only the background and the text. A foreground appears once State is set.
 * Position is clamped to 0..100 and passed to the current foreground as its percent from the left.
 */
using System;
using System.Windows.Controls;
using dalnetix;
using dalnetix.de;

namespace prileto_quad_energy
{
	class CSlider:Canvas
	{
        private CIconVector 	BackgroundIcon = null;
        private CIconVector 	ForegroundIcon = null;
        /// <summary>
        /// All three candidates are created in run, but only the one chosen by SetState is run onto
        /// this canvas. ForegroundIcon points to that one.
        /// </summary>
        private CIconVector 	fiGreen = null;
        private CIconVector 	fiYellow = null;
        private CIconVector 	fiRed = null;
        private CText           TextValue = null;

        private CSliderData     myData = null;


        private String          Unit;
        private int             nPosition;
        private SliderState     nState;

        private void loadData(CSliderData _data)
        {
            myData = _data;
        }

        public int Position
        {
            get
            {
                return nPosition;
            }
            set
            {
               SetPosition(value);
            }
        }

        public SliderState State
        {
            get
            {
                return nState;
            }
            set
            {
                SetState(value);
            }
        }

        public CSlider(CSliderData _data)
        {
            loadData(_data);
        }

        
        public void run()
		{   
			try
            {
                if (myData.myBackgroundIconData != null)
                {
                    BackgroundIcon = new CIconVector(myData.myBackgroundIconData);
                    BackgroundIcon.run(this);
                }

                if (myData.myForegroundGreenIconData != null)
                {
                    fiGreen = new CIconVector(myData.myForegroundGreenIconData);
                }

                if (myData.myForegroundYellowIconData != null)
                {
                    fiYellow = new CIconVector(myData.myForegroundYellowIconData);
                }

                if (myData.myForegroundRedIconData != null)
                {
                    fiRed = new CIconVector(myData.myForegroundRedIconData);
                }


                if (myData.myTextValueData != null)
                {
                    TextValue = new CText(myData.myTextValueData);

                    Unit = myData.myUnit;
                    // Initial text, shown until a position is set.
                    TextValue._text = "100 " + Unit;

                    TextValue.run(this);
                    
                }
			}
			catch (Exception e)
            {
                CLog.logError(e.ToString());
			}
		}

        /// <summary>
        /// Only the foreground currently shown is cleared; the other two candidates were never run.
        /// </summary>
        public void clear()
        {   
			try
			{
                if (BackgroundIcon != null)
                {
                    BackgroundIcon.clear();
                    BackgroundIcon = null;
                }
                if (ForegroundIcon != null)
                {
                    ForegroundIcon.clear();
                    ForegroundIcon = null;
                }
                if (TextValue != null)
                {
                    TextValue.clear();
                    TextValue = null;
                }
			}
			catch (Exception e)
            {
                CLog.logError(e.ToString());
			}
		}

        /// <summary>
        /// Clears the previous foreground before running the new one, so at most one colour is
        /// shown. The stored position is not applied to the new icon here, which is why
        /// RefreshDisplay sets the state before the value.
        /// </summary>
        private void SetState(SliderState _state)
        {
            nState = _state;
            if (ForegroundIcon != null)
            {
                ForegroundIcon.clear();
            }

            switch (_state)
            {
                case SliderState.green:
                    ForegroundIcon = fiGreen;
                    break;

                case SliderState.yellow:
                    ForegroundIcon = fiYellow;
                    break;

                case SliderState.red:
                    ForegroundIcon = fiRed;
                    break;
            }

            if (ForegroundIcon != null)
            {
                ForegroundIcon.run(this);
            }
        }
        
		/// <summary>
		/// Stores the clamped value, so 120 is stored as 100 and -5 as 0. The text uses val
		/// unclamped, so 120 shows as "120" plus the unit while the bar stops at 100.
		/// </summary>
		public void SetPosition(int val)
		{
            nPosition = val;
            if (val < 0)
            {
                nPosition = 0;
            }
            if (val > 100)
            {
                nPosition = 100;
            }

            // The position reaches the foreground only when a background exists as well.
            if ((ForegroundIcon != null) && (BackgroundIcon != null))
            {
                ForegroundIcon._percentFromLeft = nPosition;
            }

            if (TextValue != null)
            {
                TextValue._text = val.ToString() + " " + Unit;
            }
		}
		
	}
	
}
