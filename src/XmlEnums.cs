namespace FunctionCore
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.Serializable()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://tempuri.org/XmlPrograms.xsd")]
    public enum XmlFileSystemObjectType
    {
        /// <remarks/>
        File,

        /// <remarks/>
        Folder,

        /// <remarks/>
        Disk,

        /// <remarks/>
        Region,

        /// <remarks/>
        RegistryKey,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.Serializable()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://tempuri.org/XmlPrograms.xsd")]
    public enum XmlDiskType
    {
        /// <remarks/>
        HDD,

        /// <remarks/>
        SSD,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.Serializable()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://tempuri.org/XmlPrograms.xsd")]
    public enum XmlBusType
    {
        /// <remarks/>
        Unknown,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.Serializable()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://tempuri.org/XmlPrograms.xsd")]
    public enum XmlInternetFileType
    {
        /// <remarks/>
        Cookies,

        /// <remarks/>
        Cache,

        /// <remarks/>
        History,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.Serializable()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://tempuri.org/XmlPrograms.xsd")]
    public enum XmlProgramType
    {
        /// <remarks/>
        Browser,
    }
}
