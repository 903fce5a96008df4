# Makes client_icons.zip beside it: the icons of client_design.xml and of the sample quads' designs, each a tiny XAML
# Canvas (CIconVector stretches it to the element's size). Run: python3 samples/client/design_1/client_icons.py
import os, zipfile

NS = 'http://schemas.microsoft.com/winfx/2006/xaml/presentation'

def rect(x, y, w, h, fill, stroke=None, r=0):
    s = ' Stroke="%s" StrokeThickness="1"' % stroke if stroke else ''
    return '<Rectangle Canvas.Left="%g" Canvas.Top="%g" Width="%g" Height="%g" RadiusX="%g" RadiusY="%g" Fill="%s"%s/>' % (x, y, w, h, r, r, fill, s)

def oval(x, y, w, h, fill, stroke=None):
    s = ' Stroke="%s" StrokeThickness="2"' % stroke if stroke else ''
    return '<Ellipse Canvas.Left="%g" Canvas.Top="%g" Width="%g" Height="%g" Fill="%s"%s/>' % (x, y, w, h, fill, s)

def poly(points, fill):
    return '<Polygon Points="%s" Fill="%s"/>' % (points, fill)

def text(x, y, size, t, color='White'):
    return '<TextBlock Canvas.Left="%g" Canvas.Top="%g" FontSize="%g" Foreground="%s">%s</TextBlock>' % (x, y, size, color, t)

BG, BAR, BTN = '#FF1E2A36', '#FF2E3E4E', '#FF3C5064'
sq = lambda *parts: (40, 40, ''.join(parts))   # a square icon
ICONS = {
    # the client: panels, tabs, reconnect overlay
    'dummy.xaml': (10, 10, ''),
    'quad_bg.xaml': (512, 768, rect(0, 0, 512, 768, BG) + rect(0, 0, 512, 40, BAR)),
    'tabs.xaml': (512, 40, rect(0, 38, 512, 2, '#FF808080')),
    'tab_1.xaml': (512, 40, rect(0, 36, 170, 4, '#FFE05A1E')),
    'tab_2.xaml': (512, 40, rect(171, 36, 170, 4, '#FFE05A1E')),
    'tab_3.xaml': (512, 40, rect(342, 36, 170, 4, '#FFE05A1E')),
    'tab_down.xaml': (170, 40, rect(0, 0, 170, 40, '#40FFFFFF')),
    'reconnect_bg.xaml': (400, 200, rect(0, 0, 400, 200, '#E0000000') + text(20, 60, 20, 'Connection lost, reconnecting ...')),
    # title bar, buttons, list lines
    'sub_bg.xaml': (100, 44, rect(0, 0, 100, 44, BAR)),
    'btn.xaml': (100, 44, rect(2, 2, 96, 40, BTN, '#FF8090A0', 6)),
    'btn_down.xaml': (100, 44, rect(2, 2, 96, 40, '#FF6A88A8', '#FFFFFFFF', 6)),
    'btn_off.xaml': (100, 44, rect(2, 2, 96, 40, '#FF2A2A2A', '#FF505050', 6)),
    'line.xaml': (100, 44, rect(0, 43, 100, 1, '#40FFFFFF')),
    'line_down.xaml': (100, 44, rect(0, 0, 100, 44, '#40FFFFFF')),
    # settings dialogs, text popup, keyboard
    'popup_bg.xaml': (100, 100, rect(0, 0, 100, 100, '#F0202830', '#FF808080', 4)),
    'header.xaml': (100, 50, rect(0, 0, 100, 50, BAR)),
    'field.xaml': (100, 46, rect(1, 1, 98, 44, '#FF101820', '#FF607080')),
    'field_focus.xaml': (100, 46, rect(1, 1, 98, 44, '#FF101820', '#FFE05A1E')),
    'field_off.xaml': (100, 46, rect(1, 1, 98, 44, '#FF182028')),
    'check.xaml': (560, 46, rect(8, 11, 24, 24, '#FF101820', '#FFFFFFFF')),
    'check_on.xaml': (560, 46, rect(8, 11, 24, 24, '#FF101820', '#FFFFFFFF') + rect(13, 16, 14, 14, '#FFE05A1E')),
    'kbd_bg.xaml': (100, 100, rect(0, 0, 100, 100, '#F0101010', '#FF808080', 4)),
    'key.xaml': (70, 60, rect(1, 1, 68, 58, '#FF3C4650', '#FF707C88', 5)),
    'key_down.xaml': (70, 60, rect(1, 1, 68, 58, '#FF6A7C8E', '#FFFFFFFF', 5)),
    # quads' backgrounds and frames
    '1-3_bg.xaml': (100, 100, rect(0, 0, 100, 100, '#FF18303C')),
    '1-3_details_bg.xaml': (100, 100, rect(0, 0, 100, 100, '#40FFFFFF')),
    '1-4_bg.xaml': (100, 100, rect(0, 0, 100, 100, '#FF202C38')),
    '1-5_bg.xaml': (100, 100, rect(0, 0, 100, 100, '#FF202C38')),
    '1-13_frame.xaml': (100, 100, rect(0, 0, 100, 100, '#FF1A2430')),
    '1-13_btn.xaml': (100, 44, rect(2, 2, 96, 40, BTN, '#FF8090A0', 6)),
    '0-4_popup_bg.xaml': (100, 100, rect(0, 0, 100, 100, '#F0202830', '#FF808080', 4)),
    'miele_bg.xaml': (100, 100, rect(0, 0, 100, 100, '#FF2A2A2E')),
    'scroll_bg.xaml': (10, 100, rect(0, 0, 10, 100, '#40FFFFFF')),
    'scroll_knob.xaml': (10, 100, rect(0, 0, 10, 100, '#FFA0A0A0')),
    # signs
    '1-5_gray.xaml': sq(oval(2, 2, 36, 36, '#FF505050')),
    '1-5_red.xaml': sq(oval(2, 2, 36, 36, '#FFE03030')),
    '1-5_yellow.xaml': sq(oval(2, 2, 36, 36, '#FFE0C020')),
    '1-5_green.xaml': sq(oval(2, 2, 36, 36, '#FF30C040')),
    '1-5_gas.xaml': sq(poly('20,2 34,26 20,38 6,26', '#FF4080FF')),
    '1-5_water.xaml': sq(poly('20,2 32,24 20,38 8,24', '#FF40C0FF')),
    '1-5_power.xaml': sq(poly('24,2 8,22 18,22 14,38 32,16 22,16', '#FFFFD700')),
    '1-5_slider_bg.xaml': (100, 16, rect(0, 6, 100, 4, '#FF808080')),
    '1-5_slider_green.xaml': (16, 16, oval(0, 0, 16, 16, '#FF30C040')),
    '1-5_slider_yellow.xaml': (16, 16, oval(0, 0, 16, 16, '#FFE0C020')),
    '1-5_slider_red.xaml': (16, 16, oval(0, 0, 16, 16, '#FFE03030')),
    'a-5_play.xaml': (50, 34, rect(2, 2, 46, 30, BTN, None, 6) + poly('19,9 33,17 19,25', 'White')),
    'a-5_play_down.xaml': (50, 34, rect(2, 2, 46, 30, '#FF6A88A8', None, 6) + poly('19,9 33,17 19,25', 'White')),
    '0-4_up.xaml': sq(rect(2, 2, 36, 36, BTN, None, 5), poly('20,10 30,28 10,28', 'White')),
    '0-4_down.xaml': sq(rect(2, 2, 36, 36, BTN, None, 5), poly('10,12 30,12 20,30', 'White')),
    '0-4_ok.xaml': sq(rect(2, 2, 36, 36, BTN, None, 5)),
    'alarm.xaml': sq(poly('20,3 38,36 2,36', '#FFE03030'), rect(18, 14, 4, 12, 'White'), rect(18, 29, 4, 4, 'White')),
    '1-13_rss.xaml': sq(rect(2, 2, 36, 36, '#FFF08020', None, 6), oval(9, 25, 6, 6, 'White')),
    '1-13_new.xaml': sq(oval(4, 4, 32, 32, '#FF30C040')),
    '1-13_read.xaml': sq(rect(2, 2, 36, 36, '#FF707070', None, 6)),
    '1-13_reset.xaml': sq(oval(4, 4, 32, 32, '#FF4080FF')),
    '1-13_failure.xaml': sq(oval(4, 4, 32, 32, '#FFE03030')),
    '1-13_text.xaml': sq(rect(8, 8, 24, 3, 'White'), rect(8, 18, 24, 3, 'White'), rect(8, 28, 16, 3, 'White')),
    '1-13_web.xaml': sq(oval(4, 4, 32, 32, 'Transparent', 'White'), rect(4, 19, 32, 2, 'White')),
    # weather: the portal's symbols 1 (sun), 3 (clouds), 5 (rain) of icon set s2, details
    '1-3_s2_1.xaml': sq(oval(8, 8, 24, 24, '#FFFFD700')),
    '1-3_s2_3.xaml': sq(oval(4, 8, 18, 18, '#FFFFD700'), oval(10, 16, 28, 16, '#FFC0C8D0')),
    '1-3_s2_5.xaml': sq(oval(6, 6, 28, 16, '#FF8090A0'), rect(12, 26, 2, 8, '#FF40C0FF'), rect(20, 26, 2, 8, '#FF40C0FF'), rect(28, 26, 2, 8, '#FF40C0FF')),
    '1-3_rain.xaml': sq(poly('20,4 30,24 20,36 10,24', '#FF40C0FF')),
    '1-3_umbrella.xaml': sq(poly('4,20 20,6 36,20', '#FF40C0FF'), rect(19, 20, 2, 16, 'White')),
    '1-3_wind_direction.xaml': sq(poly('20,2 30,38 20,30 10,38', 'White')),
    # Miele appliances and their state bubbles
    'miele_brand.xaml': (90, 30, text(4, 2, 18, 'Miele', '#FFA00000')),
    'miele_error.xaml': sq(oval(2, 2, 36, 36, '#FFE03030'), rect(18, 9, 4, 14, 'White'), rect(18, 27, 4, 4, 'White')),
    'miele_device.xaml': sq(rect(6, 4, 28, 32, '#FFE0E0E0', None, 3)),
    'miele_dishwasher.xaml': sq(rect(6, 4, 28, 32, '#FFE0E0E0', None, 3), rect(9, 8, 22, 4, '#FF606060')),
    'miele_washer.xaml': sq(rect(6, 4, 28, 32, '#FFE0E0E0', None, 3), oval(11, 12, 18, 18, '#FF606060')),
    'miele_fridge.xaml': sq(rect(8, 2, 24, 36, '#FFE0E0E0', None, 3), rect(10, 16, 20, 1, '#FF606060')),
    'bubble_off.xaml': (16, 16, oval(1, 1, 14, 14, '#FF707070')),
    'bubble_on.xaml': (16, 16, oval(1, 1, 14, 14, '#FF30C040')),
    'bubble_cool.xaml': (16, 16, oval(1, 1, 14, 14, '#FF40C0FF')),
    'bubble_fault.xaml': (16, 16, oval(1, 1, 14, 14, '#FFE0C020')),
    'bubble_alarm.xaml': (16, 16, oval(1, 1, 14, 14, '#FFE03030')),
}

def make(path):
    with zipfile.ZipFile(path, 'w', zipfile.ZIP_DEFLATED) as z:
        for name in sorted(ICONS):
            w, h, body = ICONS[name]
            info = zipfile.ZipInfo(name, (2026, 1, 1, 0, 0, 0))
            info.compress_type = zipfile.ZIP_DEFLATED
            z.writestr(info, '<Canvas xmlns="%s" Width="%d" Height="%d">%s</Canvas>' % (NS, w, h, body))

if __name__ == '__main__':
    make(os.path.join(os.path.dirname(os.path.abspath(__file__)), 'client_icons.zip'))
