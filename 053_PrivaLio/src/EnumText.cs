/*
 * Attribute that carries a display string in its public Text field.
 */
using System;

namespace PrivaLio
{
    public class EnumText : Attribute
    {
        public string Text;
        
        public EnumText(string text) 
        { 
            Text = text; 
        }
    }
}
