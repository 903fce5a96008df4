/*
 * Models one colour as red, green, blue and white channel values held as doubles, usually on a 0
 * to 255 scale. It converts the colour to and from packed integers, HSB and HSV inputs, percentage
 * and squared LED calibration scales, and builds WPF gradient brushes for brightness and
 * saturation sliders. The colour setters refresh a cached intensity, while writing Intensy
 * rescales all three colour channels so the strongest one reaches a requested level, using either
 * this object's own proportions or a master colour's. GetRGBW and NormalizeRGBW move the shared
 * grey part between the colour channels and the white channel, and the Color property renders red,
 * green and blue for display.
 */
using System.Windows.Media;
using Colors = System.Windows.Media.Colors;
using dalnetix.Core.Logging;
using System;
using DColor = System.Drawing.Color;

namespace dalnetix.Data
{
    public sealed class RGBValue
    {
        private RGB_COLOR rgb_color_1;
        private RGB_COLOR rgb_color_2;
        private RGB_COLOR rgb_color_3;

        /// <summary>
        /// Channels are plain doubles with no clamping; the display conversions below treat them as
        /// 0 to 255.
        /// </summary>
        private double color_red;
        private double color_green;
        private double color_blue;
        private double color_white;

        /// <summary>
        /// Cached maximum of the three colour channels, refreshed by the colour setters and
        /// overwritten by the intensity setters; the public getter recomputes from the channels
        /// instead of reading it.
        /// </summary>
        private double intensy = 0;

        public double ColorRed { get { return color_red; } set { this.SetColorRed(value); } }
        public double ColorGreen { get { return color_green; } set { this.SetColorGreen(value); } }
        public double ColorBlue { get { return color_blue; } set { this.SetColorBlue(value); } }
        public double ColorWhite { get { return color_white; } set { this.SetColorWhite(value); } }

        /// <summary>
        /// Reading returns the current largest colour channel; writing rescales the channels, so
        /// setting 100 on (200, 100, 50) leaves (100, 50, 25).
        /// </summary>
        public double Intensy { get { return GetIntensity(); } set { SetIntensy(value); } }

        private Color color = Colors.Red;

        public Color Color
        { // Output only
            get
            {
                return GetColor();
            }
            set
            {
                color = value;
            }
        }

        /// <summary>
        /// White is not part of the displayed colour, alpha is always opaque, and the byte casts
        /// drop fractions, so 127.5 shows as 127.
        /// </summary>
        private Color GetColor()
        {
            return Color.FromArgb(0xff, (byte)color_red, (byte)color_green, (byte)color_blue);
        }

        /// <summary>
        /// Goes through the property setters so each assignment refreshes the cached intensity;
        /// white stays 0.
        /// </summary>
        public RGBValue(double red, double green, double blue)
        {
            this.ColorRed = red;
            this.ColorGreen = green;
            this.ColorBlue = blue;
        }

        /// <summary>
        /// Chains to the three-channel constructor first, then sets white, which does not touch the
        /// intensity cache.
        /// </summary>
        public RGBValue(double red, double green, double blue, double white)
            : this(red, green, blue)
        {
            this.ColorWhite = white;
        }

        /// <summary>
        /// Unpacks a 32-bit value laid out as red, green, blue, white from the highest byte down,
        /// multiplying each byte by factor; 0x11223344 with factor 1 gives red 0x11, green 0x22,
        /// blue 0x33 and white 0x44.
        /// </summary>
        public RGBValue(double val, double factor)
        {
            this.ColorRed = (((Int32)val & 0xff000000) >> 24) * factor;
            this.ColorGreen = (((Int32)val & 0x00ff0000) >> 16) * factor;
            this.ColorBlue = (((Int32)val & 0x0000ff00) >> 8) * factor;
            this.ColorWhite = ((Int32)val & 0x000000ff) * factor;
        }
        /// <summary>
        /// Packs the integer parts of red, green and blue into 24 bits with red highest, so (255,
        /// 128, 0) gives 0xFF8000, returned as a double.
        /// </summary>
        public double To3ByteKNX()
        {
            return ((int)color_red << 16) + ((int)color_green << 8) + (int)color_blue;
        }

        /// <summary>
        /// Reverse of the unpacking constructor: each channel is divided by factor, truncated to an
        /// int and shifted into its byte, red highest and white lowest, and the packed value is
        /// logged in hex before being returned as a double.
        /// </summary>
        public double To4ByteKNX(double factor)
        {
            int res = (((int)(color_red / factor)) << 24) + (((int)(color_green / factor)) << 16) + (((int)(color_blue / factor)) << 8) + ((int)(color_white / factor));

            CLog.logInfo(String.Format("To4Byte: {0:X8}",res));

            return res;
        }
        /// <summary>
        /// Squares the value and divides by range, so 128 with range 255 gives about 64.25;
        /// Calibrate_LED2Color undoes it.
        /// </summary>
        public static double Calibrated_Color2LED(double value, double range)
        {
            return (Math.Pow(value, 2) / range);
        }
        /// <summary>
        /// Applies the scalar curve to all four channels and returns a new object; the source
        /// object is not changed.
        /// </summary>
        public static RGBValue Calibrated_Color2LED(RGBValue rgb, byte range)
        {
            RGBValue rgbNew = new RGBValue(Calibrated_Color2LED(rgb.ColorRed , range),
                                           Calibrated_Color2LED(rgb.ColorGreen, range),
                                           Calibrated_Color2LED(rgb.ColorBlue , range),
                                           Calibrated_Color2LED(rgb.ColorWhite, range));
            return rgbNew;
        }

        /// <summary>
        /// Inverse of the squaring curve: the square root of value times range, so 64.25 with range
        /// 255 gives back 128.
        /// </summary>
        public static double Calibrate_LED2Color(double value, byte range)
        {
           return Math.Sqrt(value * range);
        }
        public static RGBValue Calibrate_LED2Color(RGBValue rgb, byte range)
        {
            RGBValue rgbNew = new RGBValue(Calibrate_LED2Color(rgb.ColorRed , range),
                                           Calibrate_LED2Color(rgb.ColorGreen, range),
                                           Calibrate_LED2Color(rgb.ColorBlue , range),
                                           Calibrate_LED2Color(rgb.ColorWhite, range));
            return rgbNew;
        }

        /// <summary>
        /// Maps a 0 to 100 percentage onto 0 to 255 by multiplying by 2.55, so 50 becomes 127.5;
        /// To100 divides by the same factor.
        /// </summary>
        public static double To255(double val)
        {
            return (val * 2.55);
        }
        public static double To100(double val)
        {
            return (val / 2.55);
        }
        /// <summary>
        /// Scales red, green and blue only; the result comes from the three-channel constructor, so
        /// its white is 0.
        /// </summary>
        public static RGBValue To255(RGBValue val)
        {
            return new RGBValue(To255(val.color_red), To255(val.color_green), To255(val.color_blue));
        }
        public static RGBValue To100(RGBValue val)
        {
            return new RGBValue(To100(val.color_red), To100(val.color_green), To100(val.color_blue));
        }
        /// <summary>
        /// Only parameter 1 selects HSV; every other value, including 0 and negatives, falls back
        /// to HSB.
        /// </summary>
        public static ColorSpace Param2ColorSpace(int param)
        {
            switch (param)
            {
                case 1: return ColorSpace.HSV;
                default: return ColorSpace.HSB;
            }
        }
        /// <summary>
        /// Takes hue in degrees from 0 up to 360 and saturation and brightness as fractions from 0
        /// to 1, as System.Drawing.Color reports them, and treats brightness as lightness in the
        /// hue, saturation, lightness model; channels are worked out from 0 to 1 and scaled by 255
        /// at the end.
        /// </summary>
        public static RGBValue FromHSB(double hue, double saturation, double brightness)
        {
            // Starting every channel at brightness means a lightness of 0, which makes temp2 0 and
            // skips the branch, returns black.
            double red = brightness, green = brightness, blue = brightness;

            double chroma = saturation;

            double light = brightness;

            // temp2 is the largest channel value; up to a lightness of one half it is lightness
            // times (1 + saturation), above that it approaches 1, so lightness 0.5 with saturation
            // 1 gives 1.
            double temp2 = light <= 0.5 ?
                            light * (1.0 + chroma) :
                            light + chroma - light * chroma;

            if (temp2 > 0)
            {
                // temp1 is the smallest channel value, mirrored around the lightness: with
                // lightness 0.5 and temp2 1 it is 0, and with saturation 0 temp2 equals the
                // lightness, so temp1 does too and the colour is grey.
                double temp1 = light + light - temp2;

                double tempSat = (temp2 - temp1) / temp2;

                hue /= 360;
                hue *= 6;

                // Hue is rescaled to 0 to 6; the integer part picks the sixth of the colour wheel
                // and fract is the position inside it, so 90 degrees gives sextant 1 and fract
                // 0.5.
                int sextant = (int)hue;

                double fract = hue - sextant;

                // vsf works out to (temp2 - temp1) * fract, so t2 rises from the minimum to the
                // maximum across a sextant and t3 falls from the maximum to the minimum.
                double vsf = temp2 * tempSat * fract;

                double t2 = temp1 + vsf,
                       t3 = temp2 - vsf;

                // Each sextant holds one channel at the maximum, one at the minimum and one on a
                // ramp; hue 0, saturation 1, lightness 0.5 lands in sextant 0 and yields pure red
                // (255, 0, 0).
                switch (sextant)
                {
                    case 0:
                        red = temp2;
                        green = t2;
                        blue = temp1;
                        break;
                    case 1:
                        red = t3;
                        green = temp2;
                        blue = temp1;
                        break;
                    case 2:
                        red = temp1;
                        green = temp2;
                        blue = t2;
                        break;
                    case 3:
                        red = temp1;
                        green = t3;
                        blue = temp2;
                        break;
                    case 4:
                        red = t2;
                        green = temp1;
                        blue = temp2;
                        break;
                    case 5:
                        red = temp2;
                        green = temp1;
                        blue = t3;
                        break;
                }
            }

            return new RGBValue(red * 255, green * 255, blue * 255);
        }

        /// <summary>
        /// Hue, saturation, value conversion: hue in degrees, saturation and brightness from 0 to
        /// 1, with the channels rounded to whole numbers on a 0 to 255 scale.
        /// </summary>
        public static RGBValue FromHSV(double hue, double saturation, double brightness)
        {
            // The modulo folds 360 degrees back to sextant 0; c_f is the position within the 60
            // degree sextant.
            int c_hi = Convert.ToInt32(Math.Floor(hue / 60)) % 6;
            double c_f = hue / 60 - Math.Floor(hue / 60);

            // Convert.ToInt32 rounds halves to even, so hue 30 with full saturation and brightness
            // gives c_q and c_t of 127.5 rounded to 128 and the colour (255, 128, 0).
            brightness *= 255;
            int c_v = Convert.ToInt32(brightness);
            int c_p = Convert.ToInt32(brightness * (1 - saturation));
            int c_q = Convert.ToInt32(brightness * (1 - (c_f * saturation)));
            int c_t = Convert.ToInt32(brightness * (1 - (1 - c_f) * saturation));

            // Each sextant uses a different ordering of the full value, the floor value and the
            // two ramp values; the final return covers sextant 5.
            if (c_hi == 0)
                return new RGBValue(c_v, c_t, c_p);
            if (c_hi == 1)
                return new RGBValue(c_q, c_v, c_p);
            if (c_hi == 2)
                return new RGBValue(c_p, c_v, c_t);
            if (c_hi == 3)
                return new RGBValue(c_p, c_q, c_v);
            if (c_hi == 4)
                return new RGBValue(c_t, c_p, c_v);
            return new RGBValue(c_v, c_p, c_q);
        }

        /// <summary>
        /// Builds a two-stop gradient from the fully lit hue of the current colour to black, taking
        /// hue and saturation from System.Drawing and feeding them back through FromHSB with
        /// lightness 0.5.
        /// </summary>
        public Brush SliderBrushBrightness_HSV()
        {
            // Mid grey is the fallback when any channel exceeds 255.
            RGBValue toColor = new RGBValue(128, 128, 128, 0);
            LinearGradientBrush gradient = new LinearGradientBrush();

            // RGBW To RGB

            if (color_red <= 255 &&
                color_green <= 255 &&
                color_blue <= 255)
            {
                // Only channels at or below 255 reach this conversion.
                DColor color = DColor.FromArgb((int)color_red, (int)color_green, (int)color_blue);

                toColor = RGBValue.FromHSB(color.GetHue(), color.GetSaturation(), 0.5);
            }

            gradient.GradientStops.Add(new GradientStop(toColor.Color, 0));
            gradient.GradientStops.Add(new GradientStop(Colors.Black, 1));

            return gradient;
        }
        /// <summary>
        /// Three-stop gradient: white at the start, the current hue at full lightness in the middle
        /// and black at the end; SliderBrushBrightness uses it for every colour space except HSV.
        /// </summary>
        private Brush SliderBrushBrightness_HSB()
        {
            RGBValue toColor = new RGBValue(128, 128, 128, 0);
            LinearGradientBrush gradient = new LinearGradientBrush();

            // Map  brightnesss
            gradient.GradientStops.Add(new GradientStop(Colors.White, 0));

            // FromArgb throws for channels outside 0 to 255; the catch keeps the mid grey fallback
            // for the middle stop instead of failing the brush.
            try
            {
                DColor color = DColor.FromArgb((int)color_red, (int)color_green, (int)color_blue);

                // Current color
                toColor = RGBValue.FromHSB(color.GetHue(), color.GetSaturation(), 0.5);
            }
            catch (Exception)
            {
            }
            gradient.GradientStops.Add(new GradientStop(toColor.Color, 0.5));

            gradient.GradientStops.Add(new GradientStop(Colors.Black, 1));

            return gradient;
        }

        /// <summary>
        /// Only ColorSpace.HSV picks the two-stop gradient; every other value gets the white,
        /// colour, black gradient.
        /// </summary>
        public Brush SliderBrushBrightness(ColorSpace colorSpace)
        {
            switch(colorSpace)
            {
                case ColorSpace.HSV: return SliderBrushBrightness_HSV();
                default: return SliderBrushBrightness_HSB();
            }
        }

        /// <summary>
        /// Saturation in the value model is 1 - min/max on the truncated channels, so (200, 100,
        /// 50) gives 0.75; an all-black colour returns 0 instead of dividing by zero.
        /// </summary>
        public double GetSaturation_HSV()
        {
            int max = Math.Max((int)color_red, Math.Max((int)color_green, (int)color_blue));
            int min = Math.Min((int)color_red, Math.Min((int)color_green, (int)color_blue));

            return (max == 0) ? 0 : (1d - (1d * min / max));
        }

        /// <summary>
        /// Value is the largest truncated channel over 255, so a maximum of 200 gives about 0.78.
        /// </summary>
        public double GetBrightness_HSV()
        {
            int max = Math.Max((int)color_red, Math.Max((int)color_green, (int)color_blue));

            return ((double)max) / 255;
        }

        /// <summary>
        /// Gradient across the saturation range at the current hue and lightness: fully saturated
        /// at the start, grey at the end.
        /// </summary>
        public Brush SliderBrushSaturation_HSB()
        {
            DColor color = DColor.FromArgb(0, 0, 0);

            try
            {
                // Alpha does not enter GetHue or GetBrightness, so both branches give the same hue
                // and lightness; a grey always has hue 0.
                if (color_red == color_green && color_red == color_blue)
                {
                    color = DColor.FromArgb(0, (int)color_red, (int)color_green, (int)color_blue);
                }
                else
                {
                    color = DColor.FromArgb((int)color_red, (int)color_green, (int)color_blue);
                }
            }
            catch(Exception)
            {
                // From ICX event, we can get value which is not RGB, but RGBW. 
                // Ignore this wrong color!
            }
            // If the conversion threw, color stays black, its lightness 0 makes FromHSB return
            // black, and both stops are black.
            RGBValue fromHSB = RGBValue.FromHSB(color.GetHue(), 1, color.GetBrightness());
            RGBValue toHSB = RGBValue.FromHSB(color.GetHue(), 0, color.GetBrightness());

            return new LinearGradientBrush()
            {
                GradientStops ={
                    new GradientStop(fromHSB.Color,0),
                    new GradientStop(toHSB.Color,1),
                }
            };
        }
        /// <summary>
        /// Same gradient as the HSB version but built with FromHSV, taking the value from the raw
        /// channels rather than from the converted colour.
        /// </summary>
        private Brush SliderBrushSaturation_HSV()
        {
            DColor color = DColor.FromArgb(0, 0, 0);

            try
            {
                if (color_red == color_green && color_red == color_blue)
                {
                    color = DColor.FromArgb(0, (int)color_red, (int)color_green, (int)color_blue);
                }
                else
                {
                    color = DColor.FromArgb((int)color_red, (int)color_green, (int)color_blue);
                }
            }
            catch (Exception)
            {
                // From ICX event, we can get value which is not RGB, but RGBW. 
                // Ignore this wrong color!
            }
            // GetBrightness_HSV reads the channels directly, so even when the conversion failed
            // and left hue 0, the value still follows the channel maximum.
            RGBValue fromHSV = RGBValue.FromHSV(color.GetHue(), 1, GetBrightness_HSV());
            RGBValue toHSV = RGBValue.FromHSV(color.GetHue(), 0, GetBrightness_HSV());

            return new LinearGradientBrush()
            {
                GradientStops ={
                        new GradientStop(fromHSV.Color,0),
                        new GradientStop(toHSV.Color,1),
                }
            };
        }
        /// <summary>
        /// Dispatches like SliderBrushBrightness: HSV gets the value-based gradient, every other
        /// colour space the HSB one.
        /// </summary>
        public Brush SliderBrushSaturation(ColorSpace colorSpace)
        {
            switch(colorSpace)
            {
                case ColorSpace.HSV: return SliderBrushSaturation_HSV();
                default: return SliderBrushSaturation_HSB();
            }
        }

        /// <summary>
        /// Stores the largest colour channel, starting from 0, so all-negative channels leave 0;
        /// white is not considered.
        /// </summary>
        private void UpdateIntensy()
        {
            double check = 0;

            if (color_red > check)
            {
                check = color_red;
            }

            if (color_green > check)
            {
                check = color_green;
            }

            if (color_blue > check)
            {
                check = color_blue;
            }            

            this.intensy = check;
        }

        private void SetColorRed(double value)
        {
            this.color_red = value;
            this.UpdateIntensy();
        }
        private void SetColorGreen(double value)
        {
            this.color_green = value;
            this.UpdateIntensy();
        }
        private void SetColorBlue(double value)
        {
            this.color_blue = value;
            this.UpdateIntensy();
        }

        private void SetColorWhite(double value)
        {
            this.color_white = value;
        }
        
        
        /// <summary>
        /// Ties go to red first, then green over blue, so (100, 100, 50) reports red and (50, 100,
        /// 100) reports green.
        /// </summary>
        private RGB_COLOR WhoIsMax()
        {
            if (this.color_red >= this.color_green && this.color_red >= this.color_blue)
            {
                return RGB_COLOR.RED;
            }

            if (this.color_green >= this.color_blue)
            {
                return RGB_COLOR.GREEN;
            }

            return RGB_COLOR.BLUE;
        }


        /// <summary>
        /// Mirror of WhoIsMax for the smallest channel, with the same tie order.
        /// </summary>
        private RGB_COLOR WhoIsMin()
        {
            if (this.color_red <= this.color_green && this.color_red <= this.color_blue)
            {
                return RGB_COLOR.RED;
            }

            if (this.color_green <= this.color_blue)
            {
                return RGB_COLOR.GREEN;
            }

            return RGB_COLOR.BLUE;
        }
        /// <summary>
        /// Same comparison as the private overload but on another object's channels;
        /// SetIntensyByMaster uses it to choose the reference channel.
        /// </summary>
        public RGB_COLOR WhoIsMax(RGBValue rgb)
        {
            if (rgb.ColorRed >= rgb.ColorGreen && rgb.ColorRed >= rgb.ColorBlue)
            {
                return RGB_COLOR.RED;
            }

            if (rgb.ColorGreen >= rgb.ColorBlue)
            {
                return RGB_COLOR.GREEN;
            }

            return RGB_COLOR.BLUE;
        }

        /// <summary>
        /// Scales value by newValue/oldValue and rounds half to even; when the reference channel is
        /// 0 the channel takes newValue directly, so an all-black colour set to 80 becomes (80, 80,
        /// 80).
        /// </summary>
        private double CalculateIntensy(double value, double oldValue, double newValue)
        {
            return (oldValue == 0) ? newValue : (Math.Round((value * newValue) / oldValue));
        }

        /// <summary>
        /// Keeps the hue by scaling the other two channels in proportion to the largest one, then
        /// sets the largest to value; white is left alone.
        /// </summary>
        private void SetIntensy(double value)
        {
            this.intensy = value;

            RGB_COLOR max = this.WhoIsMax();
            
            switch(max)
            {
                case RGB_COLOR.RED:
                    {
                        this.color_green   = this.CalculateIntensy(this.color_green, this.color_red, value);
                        this.color_blue    = this.CalculateIntensy(this.color_blue , this.color_red, value);
                        // Red is written only after both ratios have used its old value; writing
                        // it first would make each ratio 1 and leave green and blue unchanged.
                        this.color_red     = value;

                        break;
                    }
                case RGB_COLOR.GREEN:
                    {
                        this.color_red     = this.CalculateIntensy(this.color_red, this.color_green, value);
                        this.color_blue    = this.CalculateIntensy(this.color_blue, this.color_green, value);
                        this.color_green   = value;

                        break;
                    }
                case RGB_COLOR.BLUE:
                    {
                        this.color_red     = this.CalculateIntensy(this.color_red , this.color_blue, value);
                        this.color_green   = this.CalculateIntensy(this.color_green, this.color_blue, value);
                        this.color_blue    = value;

                        break;
                    }
                case RGB_COLOR.RED_GREEN:
                    {
                        this.color_blue  = this.CalculateIntensy(this.color_blue, this.color_red, value);
                        this.color_red   = value;
                        this.color_green = value;

                        break;
                    }
                case RGB_COLOR.RED_BLUE:
                    {
                        this.color_green = this.CalculateIntensy(this.color_green, this.color_red, value);
                        this.color_red   = value;
                        this.color_blue  = value;

                        break;
                    }
                case RGB_COLOR.GREEN_BLUE:
                    {
                        this.color_red   = this.CalculateIntensy(this.color_red, this.color_green, value);
                        this.color_blue  = value;
                        this.color_green = value;

                        break;
                    }
                case RGB_COLOR.RED_GREEN_BLUE:
                    {
                        this.color_red   = value;
                        this.color_blue  = value;
                        this.color_green = value;

                        break;
                    }
            }

        }

        /// <summary>
        /// Largest of the three colour channels, starting from blue so negative values come back as
        /// they are; (200, 100, 50) gives 200.
        /// </summary>
        private double GetIntensity()
        {
            double check = this.color_blue;
            
            if (this.color_red > check)
            {
                check = this.color_red;
            }

            if (this.color_green > check)
            {
                check = this.color_green;
            }

            return check;
        }

        /// <summary>
        /// Overwrites this object's colour channels with the master's proportions scaled so the
        /// master's largest channel maps to value; master (0, 200, 100) with value 50 gives (0, 50,
        /// 25). This object's previous colour does not enter the result and its white is left as it
        /// was.
        /// </summary>
        public void SetIntensyByMaster(double value, RGBValue master)
        {
            this.intensy = value;

            RGB_COLOR max = WhoIsMax(master);

            switch (max)
            {
                case RGB_COLOR.RED:
                    {
                        this.color_green = this.CalculateIntensy(master.ColorGreen, master.ColorRed, value);
                        this.color_blue  = this.CalculateIntensy(master.ColorBlue , master.ColorRed, value);
                        this.color_red   = value;

                        break;
                    }
                case RGB_COLOR.GREEN:
                    {
                        this.color_red   = this.CalculateIntensy(master.ColorRed, master.ColorGreen, value);
                        this.color_blue  = this.CalculateIntensy(master.ColorBlue, master.ColorGreen, value);
                        this.color_green = value;

                        break;
                    }
                case RGB_COLOR.BLUE:
                    {
                        this.color_red   = this.CalculateIntensy(master.ColorRed, master.ColorBlue, value);
                        this.color_green = this.CalculateIntensy(master.ColorGreen, master.ColorBlue, value);
                        this.color_blue  = value;

                        break;
                    }
                case RGB_COLOR.RED_GREEN:
                    {
                        this.color_blue  = this.CalculateIntensy(master.ColorBlue, master.ColorRed, value);
                        this.color_red   = value;
                        this.color_green = value;

                        break;
                    }
                case RGB_COLOR.RED_BLUE:
                    {
                        this.color_green = this.CalculateIntensy(master.ColorGreen, master.ColorRed, value);
                        this.color_red   = value;
                        this.color_blue  = value;

                        break;
                    }
                case RGB_COLOR.GREEN_BLUE:
                    {
                        this.color_red  = this.CalculateIntensy(master.ColorRed, master.ColorGreen, value);
                        this.color_blue = value;
                        this.color_green = value;

                        break;
                    }
                case RGB_COLOR.RED_GREEN_BLUE:
                    {
                        this.color_red   = value;
                        this.color_blue  = value;
                        this.color_green = value;

                        break;
                    }
            }

        }

        /// <summary>
        /// Assigns the fields directly, bypassing the setters, so the cached intensy field keeps
        /// its previous value.
        /// </summary>
        public void CopyColorFromRGB(RGBValue rgb)
        {
            this.color_red   = rgb.ColorRed;
            this.color_green = rgb.ColorGreen;
            this.color_blue  = rgb.ColorBlue;
            this.color_white = rgb.ColorWhite;
        }

        /// <summary>
        /// Splits out the grey part: white becomes the smallest channel, capped at 255, and is
        /// subtracted from the three colour channels, so (200, 100, 50) becomes (150, 50, 0) with
        /// white 50. The current object is not changed.
        /// </summary>
        public RGBValue GetRGBW()
        {
            double check = 255;

            if (color_red < check)
            {
                check = color_red;
            }

            if (color_green < check)
            {
                check = color_green;
            }

            if (color_blue < check)
            {
                check = color_blue;
            }

            RGBValue rgbw = new RGBValue(this.color_red, this.color_green, this.color_blue);

            rgbw.color_white = check;

            rgbw.color_red -= rgbw.color_white;
            rgbw.color_green -= rgbw.color_white;
            rgbw.color_blue -= rgbw.color_white;

            return rgbw;
        }

        /// <summary>
        /// Folds white back into red, green and blue; if any sum passes 255, all three are scaled
        /// by 255 over the largest sum to keep their ratios, so (150, 50, 0) with white 150 gives
        /// sums (300, 200, 150) and then (255, 170, 127.5). Only the argument is read, and the
        /// result has white 0.
        /// </summary>
        public RGBValue NormalizeRGBW(RGBValue rgb)
        {
           double to_red   = rgb.ColorRed   + rgb.ColorWhite;
           double to_green = rgb.ColorGreen + rgb.ColorWhite;
           double to_blue  = rgb.ColorBlue  + rgb.ColorWhite;

           // too_bright ends above 0 exactly when at least one sum exceeds 255; only that test
           // uses it below.
           double too_bright = 0;

           if(to_red > 255)
           {
                too_bright = to_red - 255;
           }

            if (to_green > 255 + too_bright)
            {
                too_bright = to_green - 255;
            }

            if (to_blue > 255 + too_bright)
            {
                 too_bright = to_blue - 255;
            }
            
            double corr_factor = 0;

            if(too_bright > 0)
            {
                double max = to_red;

                if(to_green > max)
                {
                    max = to_green;
                }

                if(to_blue > max)
                {
                    max = to_blue;
                }

                // Subtracting corr_factor times each sum equals multiplying it by 255/max, so the
                // largest sum lands exactly on 255; with max 300 the factor is 0.15.
                corr_factor = (max - 255) / max;


            }

            RGBValue rgb_new = new RGBValue(to_red   - corr_factor * to_red, 
                                            to_green - corr_factor * to_green, 
                                            to_blue  - corr_factor * to_blue);

            return rgb_new;
        }

        /// <summary>
        /// Normalizes this object's own channels into a new object.
        /// </summary>
        public RGBValue NormalizeRGBW()
        {
            return NormalizeRGBW(this);
        }
    }
}
