/*
 * Serializable holder for a file's name parts, size, raw bytes, MIME type, URI and numeric ID.
 * Custom ISerializable code writes these eight values under fixed keys and the special constructor
 * reads them back. ID starts at -1 until set. The properties are plain get and set wrappers with
 * no validation, and Length is not tied to the length of Content.
 */
using System;
using System.Runtime.Serialization;

namespace Lannera.Afx.ComponentModel
{
    [Serializable]
    public class FileObject : ISerializable
    {
        private string _name;
        private string _extension;
        private string _fullName;
        private long _length;
        private byte[] _content;
        private string _mimeType;
        private string _uri;
        /// <summary>
        /// -1 is the initial ID of a new instance. The deserialization constructor overwrites it
        /// with the stored value.
        /// </summary>
        private long _id = -1;

        public FileObject()
        {
        }

        //Called while deserializing
        public FileObject(SerializationInfo info, StreamingContext context)
        {
            // Keys and types must match those written in GetObjectData exactly, because
            // SerializationInfo throws when a requested key is missing.
            _id = info.GetInt64("ID");
            _name = info.GetString("Name");
            _extension = info.GetString("Extension");
            _fullName = info.GetString("FullName");
            _length = info.GetInt64("Length");
            // Content is read back as a whole byte array. A null array written earlier comes back
            // as null.
            _content = (byte[])info.GetValue("Content", typeof(byte[]));
            _mimeType = info.GetString("MimeType");
            _uri = info.GetString("Uri");
        }

        //called while serializing
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Virtual so a derived type can add its own entries. It must keep writing these keys,
            // since the constructor reads every one of them back.
            info.AddValue("ID", ID);
            info.AddValue("Name", Name);
            info.AddValue("Extension", Extension);
            info.AddValue("FullName", FullName);
            info.AddValue("Length", Length);
            // The full file bytes go into the serialized form, so its size grows with the file.
            info.AddValue("Content", Content);
            info.AddValue("MimeType", MimeType);
            info.AddValue("Uri", Uri);
        }

        public long ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public string FullName
        {
            get { return _fullName; }
            set { _fullName = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Extension
        {
            get { return _extension; }
            set { _extension = value; }
        }

        /// <summary>
        /// Set independently of Content, so it holds whatever the caller assigned.
        /// </summary>
        public long Length
        {
            get { return _length; }
            set { _length = value; }
        }

        public string MimeType
        {
            get { return _mimeType; }
            set { _mimeType = value; }
        }
        public byte[] Content
        {
            get { return _content; }
            set { _content = value; }
        }

        public string Uri
        {
            get { return _uri; }
            set { _uri = value; }
        }

    }
}
