    /// <summary>
    /// Holds twenty-seven fixed GUID strings as internal constants, guid00 through guid26, with no
    /// methods or state; because they are const, each value is compiled into any code in the
    /// assembly that references it, so an edit takes effect only after that code is rebuilt.
    /// </summary>
    internal class guids {
        /// <summary>
        /// Each value is uppercase hexadecimal in the hyphenated 8-4-4-4-12 form without braces, so
        /// an ordinal string comparison against lowercase or braced text fails, while comparing
        /// parsed System.Guid values ignores that formatting.
        /// </summary>
        internal const string guid00 = "305E0A32-45DD-494A-999F-D73F83204AE5";

        internal const string guid01 = "0FDBCD75-90FB-4D4D-83E4-EB9090FD5CBE";

        internal const string guid02 = "192527EE-3F7F-4867-B9DF-E422FE50EC5B";

        internal const string guid03 = "360C264D-0A24-4CD8-8B80-31844B85E0EF";

        internal const string guid04 = "A4CF442C-A846-412E-B100-83A59B350F06";

        internal const string guid05 = "1383252A-6EAA-4FDB-806E-7FCCF8C29437";

        internal const string guid06 = "808BA388-6755-4D46-9BE4-94AAA8EB8F39";

        internal const string guid07 = "9B0762F9-538F-42EA-A3EB-81C28676703E";

        internal const string guid08 = "A7307CA1-2DCE-4FE5-8F22-C71D0959562F";

        internal const string guid09 = "C10BCE57-AB32-499F-86DE-6194981C59AF";

        internal const string guid10 = "74BBCD86-EE76-4B74-B702-251E60D19829";

        internal const string guid11 = "38C44042-7045-4683-969E-C3949D938F1E";

        internal const string guid12 = "BB1B86F6-AB13-4B16-AE45-CD47069EA99F";

        internal const string guid13 = "E799D604-E6A1-4306-9F3E-12BC915734DF";

        internal const string guid14 = "BD607B33-BB66-4C34-9D44-94B365D3F665";

        internal const string guid15 = "38A3B25E-7539-4917-B0DE-534EE70F6A00";

        internal const string guid16 = "FBFE5348-2BBF-452C-AF24-B702DB54DF4D";

        internal const string guid17 = "A996129E-566B-49E0-B67F-E42F1DDB6254";

        internal const string guid18 = "4826F084-15A6-4FC4-9248-C14762E4D7A8";

        internal const string guid19 = "FDC61E4D-B97E-4EB2-BEF7-EBD7250E0D2F";

        internal const string guid20 = "460D768E-7A3D-44F2-830D-DBB613203447";

        internal const string guid21 = "2ED7419F-4478-4C7E-B34E-EDEE88885902";

        internal const string guid22 = "8E57C377-DF51-4AB9-92FB-98565FCCE30C";

        internal const string guid23 = "64222818-0C9F-4B09-9ADA-CC1DE4A7D793";

        internal const string guid24 = "847C6885-D9E3-415E-8E17-F5EDE59072E8";

        /// <summary>
        /// All twenty-seven values are distinct, so no two names share an identifier, and the names
        /// run in an unbroken two-digit sequence ending here.
        /// </summary>
        internal const string guid25 = "49DD1FEA-31B3-41BB-9B79-B640F6389644";

        internal const string guid26 = "D0A92827-D5E9-424F-AF6E-A2D52893FDE4";
    }
