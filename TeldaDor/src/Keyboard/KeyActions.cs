/*
 * Defines keyboard action names as strings. GetAllKeys builds the list of all five on its first
 * call and returns that same list instance afterwards, so any change a caller makes to it is seen
 * by later callers.
 */
using System.Collections.Generic;

namespace TeldaDor.Keyboard
{
    public static class KeyActions
    {
        public static readonly string KEY_OPENCLOSE = "openclose";
        public static readonly string KEY_TABNEXT = "tabnext";
        public static readonly string KEY_TABPREV = "tabprev";
        public static readonly string KEY_SCROLLUP = "scrollup";
        public static readonly string KEY_SCROLLDOWN = "scrolldown";

		private static List<string> _allKeys; 
		public static List<string> GetAllKeys()
		{
			if(_allKeys == null)
				_allKeys = new List<string>
					{
						KEY_OPENCLOSE,
						KEY_TABNEXT,
						KEY_TABPREV,
						KEY_SCROLLUP,
						KEY_SCROLLDOWN
					};
			return _allKeys;
		}
    }
}
