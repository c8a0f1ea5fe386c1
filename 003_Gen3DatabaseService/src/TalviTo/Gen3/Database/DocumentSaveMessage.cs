/*
 * WCF message contracts for uploading a document: DocumentSaveMessage carries Name and Assay as
 * required SOAP headers and DataStream as its only body member, which lets WCF stream the upload,
 * and DocumentResponse carries just a Result flag and Error text as headers.
 */
using System;
using System.IO;
using System.ServiceModel;

namespace TalviTo.Gen3.Database
{
    [MessageContract]
    public class DocumentSaveMessage
    {
        [MessageHeader(MustUnderstand = true)]
        public String Name
        {
            get;
            set;
        }

        [MessageHeader(MustUnderstand = true)]
        public String Assay
        {
            get;
            set;
        }

        [MessageBodyMember(Order = 1)]
        public Stream DataStream
        {
            get;
            set;
        }
    }

    [MessageContract]
    public class DocumentResponse
    {
        [MessageHeader(MustUnderstand = true)]
        public Boolean Result
        {
            get;
            set;
        }

        [MessageHeader(MustUnderstand = true)]
        public String Error
        {
            get;
            set;
        }
    }
}
