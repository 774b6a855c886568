using System;
using Foundation;

namespace GuiMac {
    public class BaseTermsModel : NSObject, IComparable<BaseTermsModel> {
        private string _id;
        private string _name;
        private string _heading;
        private bool _isSystemTerm;
        private bool _selected;

        [Export ("Id")]
        public string Id
        {
            get { return _id; }
            set {
                WillChangeValue ("Id");
                _id = value;
                DidChangeValue ("Id");
            }
        }

        [Export ("Name")]
        public string Name
        {
            get { return _name; }
            set {
                WillChangeValue ("Name");
                _name = value;
                DidChangeValue ("Name");
            }
        }

        [Export ("Heading")]
        public string Heading
        {
            get { return _heading; }
            set {
                WillChangeValue ("Heading");
                _heading = value;
                DidChangeValue ("Heading");
            }
        }

        [Export ("IsSystemTerm")]
        public bool IsSystemTerm
        {
            get { return _isSystemTerm; }
            set {
                WillChangeValue ("IsSystemTerm");
                _isSystemTerm = value;
                DidChangeValue ("IsSystemTerm");
            }
        }

        [Export ("Selected")]
        public bool Selected
        {
            get { return _selected; }
            set {
                WillChangeValue ("Selected");
                _selected = value;
                DidChangeValue ("Selected");
            }
        }

        public bool ItemIsSelected ()
        {
            return Selected;
        }

        // Terms lists are listed under their heading (TermsDataSource makes a section of each run of one heading), by name
        public int CompareTo (BaseTermsModel other)
        {
            var byHeading = string.Compare (Heading, other?.Heading, StringComparison.CurrentCultureIgnoreCase);
            return byHeading != 0 ? byHeading : string.Compare (Name, other?.Name, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
