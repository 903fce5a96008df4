/*
 * Collects a PIN of at most four digits, one at a time, with deletion of the last digit or
 * clearing of all, and masks it as one asterisk per digit. The callback given to the constructor
 * is raised from AddDigit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using dalnetix;

namespace prileto_quad_email {
    class CPIN {
        public string pin {
            get { return _pin; }
        }
        string _pin = "";

        public delegate void DelegateOnPIN(string _pin);
        DelegateOnPIN myOnPIN;

        public CPIN(DelegateOnPIN _onPIN) {
            myOnPIN = _onPIN;
        }

        // methods

        // add digit to display
        public void AddDigit(String _digit) {
            if (pin.Length < 4) _pin += _digit;
            // This runs after every add, so a press on a full PIN drops the digit but still raises
            // the callback again with the same four digits.
            if (pin.Length == 4 && myOnPIN != null) myOnPIN(pin); 
        }

        // delete last digit by format
        public void Delete() {
            if (_pin.Length > 0) {
                _pin = _pin.Substring(0, _pin.Length - 1);
            }
        }

        // reset shortcut
        public void Clear() {
            _pin = "";
        }

        public override string ToString() {
            String text = "";
            for (int i = 0; i < pin.Length; i++) 
                text += "*";
            return text;
        }

        // check valid
        public bool IsComplete() {
            return pin.Length == 4;
        }
    }
}
