/*
 * Defines a configuration element holding a major number, a minor number and a directory. Each
 * value is stored through the base ConfigurationElement indexer under a key looked up at runtime.
 * The parameterless constructor lets the configuration system create instances, and the
 * three-argument one sets all three values.
 */
using System.Configuration;


public sealed class VersionElement : ConfigurationElement {
    
    public VersionElement() {
    }
    
    /// <summary>
    /// The instanceType argument becomes MajorNumber.
    /// </summary>
    public VersionElement(int instanceType, int instanceMinorNumber, string instanceDirectory) {
        this.Directory = instanceDirectory;
        this.MajorNumber = instanceType;
        this.MinorNumber = instanceMinorNumber;
    }
    
    [ConfigurationProperty("majorNumber")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    public int MajorNumber {
        get {
            // Casting the stored value to int assumes an int was stored under this key.
            return ((int)(this[LocalizedText.cb(1491613248)]));
        }
        set {
            this[LocalizedText.cb(1491613248)] = value;
        }
    }
    
    [ConfigurationProperty("minorNumber")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    public int MinorNumber {
        get {
            return ((int)(this[LocalizedText.cb(1491613298)]));
        }
        set {
            this[LocalizedText.cb(1491613298)] = value;
        }
    }
    
    [ConfigurationProperty("directory")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    public string Directory {
        get {
            // Returns whatever string is stored under this key, or null if none.
            return ((string)(this[LocalizedText.cb(1491613212)]));
        }
        set {
            this[LocalizedText.cb(1491613212)] = value;
        }
    }
}
