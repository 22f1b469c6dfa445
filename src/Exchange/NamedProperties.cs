/*
 * Holds, as string constants, the full URI names of Exchange store properties, grouped into nested
 * static classes by item kind, together with the namespace and property-set prefixes those names
 * are built from. Each name takes one of three shapes: a schema namespace followed by a local name
 * (urn:schemas:..., DAV:...), a mapi/proptag/ URI carrying a hexadecimal tag, or a mapi/id/ URI
 * that joins a property-set GUID from Namespaces.PropertySets to a hexadecimal ID. There is no
 * state or logic. Because every member is const, its value is compiled into calling code, so
 * callers in other assemblies must be recompiled after any value changes. Several constants in
 * different groups hold the identical string.
 */
using Microsoft.Exchange.WebServices.Data;

namespace talnerex.SPS.MailServers.Exchange
{
    /// <summary>
    /// Has no members of its own outside the nested groups, so a caller writes
    /// NamedProperties.Group.Member. For example, NamedProperties.Item.Subject resolves to
    /// urn:schemas:httpmail:subject, which is Namespaces.HttpMail followed by subject.
    /// </summary>
    public static class NamedProperties
    {
        #region Appointment

        /// <summary>
        /// Most names here are in the set Namespaces.PropertySets.Appointment, and When and
        /// IsException are in PropertySets.Meeting. The rest are proptag, httpmail or calendar
        /// names. The Starttime/PRStartTime and EndTime/PREndTime pairs each set a named-property
        /// form beside a proptag form. Their strings differ, so a request must name the exact form
        /// whose value the caller then reads.
        /// </summary>
        public static class Appointment
        {
            /// <summary>
            /// Equals Namespaces.PropertySets.Appointment followed by 0x820d, and most entries
            /// below reuse that same prefix. A change to the GUID text in one entry would name a
            /// property in a different set, with no error at compile time.
            /// </summary>
            public const string Starttime = "http://schemas.microsoft.com/mapi/id/{00062002-0000-0000-C000-000000000046}/0x820d";
            public const string PRStartTime = "http://schemas.microsoft.com/mapi/proptag/x600040";
            public const string EndTime = "http://schemas.microsoft.com/mapi/id/{00062002-0000-0000-C000-000000000046}/0x820e";
            public const string PREndTime = "http://schemas.microsoft.com/mapi/proptag/x610040";
            public const string IsAllDavEvent = "http://schemas.microsoft.com/mapi/id/{00062002-0000-0000-C000-000000000046}/0x8215";
            public const string FreeBusyStatus = "http://schemas.microsoft.com/mapi/id/{00062002-0000-0000-C000-000000000046}/0x8205";
            public const string Location = "http://schemas.microsoft.com/mapi/id/{00062002-0000-0000-C000-000000000046}/0x8208";
            /// <summary>
            /// Uses the Meeting set prefix (6ED8DA90-...), not the Appointment set, so the ID 0x22
            /// is read inside that set. The same hex ID under another GUID would be a different
            /// property.
            /// </summary>
            public const string When = "http://schemas.microsoft.com/mapi/id/{6ED8DA90-450B-101B-98DA-00AA003F1305}/0x22";

            public const string IsRecurring = "http://schemas.microsoft.com/mapi/id/{00062002-0000-0000-C000-000000000046}/0x8223";
            public const string MeetingRequestWasSent = "http://schemas.microsoft.com/mapi/id/{00062002-0000-0000-C000-000000000046}/0x8229";
            /// <summary>
            /// Holds the same string as Message.ResponseRequested, so the two constants name one
            /// property and can be used interchangeably.
            /// </summary>
            public const string IsResponseRequested = "http://schemas.microsoft.com/mapi/proptag/x63000b";
            public const string IsException = "http://schemas.microsoft.com/mapi/id/{6ED8DA90-450B-101B-98DA-00AA003F1305}/0xa";
            public const string ResponseType = "http://schemas.microsoft.com/mapi/id/{00062002-0000-0000-C000-000000000046}/0x8218";

            public const string SentDisplayName = "http://schemas.microsoft.com/mapi/proptag/0x0042001f";
            public const string SentEmailAddress = "http://schemas.microsoft.com/mapi/proptag/x0065001f";
            public const string SentEmailAddressType = "http://schemas.microsoft.com/mapi/proptag/x0064001f";

            /// <summary>
            /// These three reuse the httpmail to, cc and bcc names and are equal to Message.To,
            /// Message.Cc and Message.Bcc. Asking an appointment for its attendees therefore
            /// requests the same property names as a message's recipient lists.
            /// </summary>
            public const string RequiredAttendees = "urn:schemas:httpmail:to";
            public const string OptionalAttendees = "urn:schemas:httpmail:cc";
            public const string Resources = "urn:schemas:httpmail:bcc";

            /// <summary>
            /// From here down to ConferenceType and the URLs, every entry is an Appointment-set ID.
            /// Only the trailing hex differs, for example 0x8213 for Duration and 0x8234 for
            /// Timezone.
            /// </summary>
            public const string Duration = "http://schemas.microsoft.com/mapi/id/{00062002-0000-0000-C000-000000000046}/0x8213";
            public const string Timezone = "http://schemas.microsoft.com/mapi/id/{00062002-0000-0000-C000-000000000046}/0x8234";
            public const string AppointmentReplyTime = "http://schemas.microsoft.com/mapi/id/{00062002-0000-0000-C000-000000000046}/0x8220";
            public const string AppointmentSequenceNumber = "http://schemas.microsoft.com/mapi/id/{00062002-0000-0000-C000-000000000046}/0x8201";
            public const string AppointmentState = "http://schemas.microsoft.com/mapi/id/{00062002-0000-0000-C000-000000000046}/0x8217";
            public const string RecurrenceType = "http://schemas.microsoft.com/mapi/id/{00062002-0000-0000-C000-000000000046}/0x8231";
            public const string ConferenceType = "http://schemas.microsoft.com/mapi/id/{00062002-0000-0000-C000-000000000046}/0x8241";
            public const string DisallowNewTimeProposal = "http://schemas.microsoft.com/mapi/id/{00062002-0000-0000-C000-000000000046}/0x825a";
            public const string IsOnlineMeeting = "http://schemas.microsoft.com/mapi/id/{00062002-0000-0000-C000-000000000046}/0x8240";
            public const string MeetingWorkspaceUrl = "http://schemas.microsoft.com/mapi/id/{00062002-0000-0000-C000-000000000046}/0x8209";
            public const string NetShowUrl = "http://schemas.microsoft.com/mapi/id/{00062002-0000-0000-C000-000000000046}/0x8248";
            public const string RecurrecenceBlob = "http://schemas.microsoft.com/mapi/id/{00062002-0000-0000-C000-000000000046}/0x8216";  // For reference

            /// <summary>
            /// Its prefix equals Namespaces.Calendar, and it is the only calendar-schema name in
            /// this group.
            /// </summary>
            public const string InstanceType = "urn:schemas:calendar:instancetype";
        }

        #endregion Appointment

        #region Attachment

        /// <summary>
        /// Filename, Filename2 and LongFilename are three distinct strings: two proptags and one
        /// httpmail name. Each one must be requested separately, and a match on one says nothing
        /// about the others.
        /// </summary>
        public static class Attachment
        {
            public const string Size = "http://schemas.microsoft.com/mapi/proptag/x0E200003";
            public const string Filename = "http://schemas.microsoft.com/mapi/proptag/x3707001f";
            public const string Filename2 = "http://schemas.microsoft.com/mapi/proptag/x3704001f";
            public const string LongFilename = "urn:schemas:httpmail:attachmentfilename";

            /// <summary>
            /// Apart from Filename and Filename2, these attachment entries are proptags and no
            /// group entry here uses a named-property set.
            /// </summary>
            public const string ContentDisposition = "http://schemas.microsoft.com/mapi/proptag/x3716001e";
            public const string MimeType = "http://schemas.microsoft.com/mapi/proptag/x370e001f";
            public const string ContentLocation = "http://schemas.microsoft.com/mapi/proptag/x3713001f";
            public const string CID = "http://schemas.microsoft.com/mapi/proptag/x3712001f";
        }

        #endregion Attachment

        #region Task

        /// <summary>
        /// Mixes the Tasks set (PropertySets.Tasks, 00062003-...) with the Common set
        /// (PropertySets.Common, 00062008-...). The set and the hex ID together pick the property,
        /// so the same ID under a different GUID is not interchangeable.
        /// </summary>
        public static class Task // Described in http://msdn.microsoft.com/en-us/library/bb508240.aspx
        {
            public const string ActualWork = "http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/0x8110";
            public const string AssignedTime = "http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/0x8115";
            /// <summary>
            /// BillingInformation, Companies, Contacts, Mileage, UtcDueDate, IsAssignmentEditable,
            /// StartDate and EndDate sit in the Common set, not the Tasks set, even though they
            /// appear in this task group.
            /// </summary>
            public const string BillingInformation = "http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/0x8535";
            public const string ChangeCount = "http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/0x8112";
            public const string Companies = "http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/0x8539";
            public const string CompleteDate = "http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/0x810f";
            public const string Contacts = "http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/0x853a";
            public const string DelegationState = "http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/0x812a";
            public const string Delegator = "http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/0x8121";
            public const string DueDate = "http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/0x8105";
            /// <summary>
            /// Holds the identical string to EndDate below (Common set, 0x8517). Writing either
            /// constant sets the same property, and reading either one returns the same value.
            /// </summary>
            public const string UtcDueDate = "http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/0x8517";
            public const string IsAssignmentEditable = "http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/0x8518";
            public const string IsComplete = "http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/0x811c";
            public const string IsRecurring = "http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/0x8126";
            public const string IsTeamTask = "http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/0x8103";
            public const string Mileage = "http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/0x8534";
            public const string Owner = "http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/0x811f";
            public const string PercentComplete = "http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/0x8102";
            /// <summary>
            /// StartDate (0x8516) and EndDate (0x8517) are adjacent IDs in the Common set. EndDate
            /// duplicates UtcDueDate above.
            /// </summary>
            public const string StartDate = "http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/0x8516";
            public const string EndDate = "http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/0x8517";
            public const string TaskStatus = "http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/0x8101";
            public const string StatusDescription = "http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/0x8137";   // Reference: OWB
            public const string TotalWork = "http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/0x8111";
            public const string TaskRecurrence = "http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/0x8116";

            /// <summary>
            /// Unlike most of this group, it is a proptag and not a named property, so it carries
            /// no property-set GUID.
            /// </summary>
            public const string FlagCompleteTime = "http://schemas.microsoft.com/mapi/proptag/x10910040";
        }

        #endregion Task

        #region Item

        /// <summary>
        /// Holds names that are not tied to one item kind: class, subject, sensitivity, dates,
        /// size, flags, bodies, reminders, attachments and verb state. They mix the DAV, exchange,
        /// httpmail and proptag shapes.
        /// </summary>
        public static class Item
        {
            /// <summary>
            /// ContentClass (DAV namespace) and ItemClass (exchange namespace) are separate
            /// properties with separate strings. One cannot stand in for the other in a request.
            /// </summary>
            public const string ContentClass = "DAV:contentclass";
            public const string ItemClass = "http://schemas.microsoft.com/exchange/outlookmessageclass";
            public const string Subject = "urn:schemas:httpmail:subject";
            public const string Sensitivity = "http://schemas.microsoft.com/exchange/sensitivity";
            public const string Received = "urn:schemas:httpmail:datereceived";
            public const string MessageSize = "http://schemas.microsoft.com/mapi/proptag/xe080003";
            public const string Categories = "http://schemas.microsoft.com/exchange/keywords-utf8";

            public const string Importance = "urn:schemas:httpmail:importance";
            public const string InReplyTo = "http://schemas.microsoft.com/mapi/proptag/x1042001f";
            public const string IsSubmitted = "urn:schemas:httpmail:submitted";

            /// <summary>
            /// The plain-text body is a proptag, while the HTML body below is an httpmail name.
            /// Fetching both means listing two names of different shapes.
            /// </summary>
            public const string TextBody = "http://schemas.microsoft.com/mapi/proptag/x1000001f";
            public const string HtmlBody = "urn:schemas:httpmail:htmldescription";

            public const string MessageFlags = "http://schemas.microsoft.com/mapi/proptag/xe070003";

            public const string SentDate = "http://schemas.microsoft.com/mapi/proptag/x390040";
            public const string CreationDate = "http://schemas.microsoft.com/mapi/proptag/x30070040";

            public const string ReplyToNames = "http://schemas.microsoft.com/mapi/proptag/x50001f";

            /// <summary>
            /// All three reminder entries are Common-set IDs (0x8501 to 0x8503), so they share the
            /// PropertySets.Common prefix.
            /// </summary>
            public const string ReminderDueBy = "http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/0x8502";
            public const string ReminderIsSet = "http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/0x8503";
            public const string ReminderMinutesBeforeState = "http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/0x8501";

            public const string HasAttachments = "http://schemas.microsoft.com/mapi/proptag/xe1b000b";

            /// <summary>
            /// LastVerbExecuted and LastVerbExecutedOn, together with IconIndex below, are proptags
            /// whose tags begin 1081, 1082 and 1080.
            /// </summary>
            public const string LastVerbExecuted = "http://schemas.microsoft.com/mapi/proptag/x10810003";
            public const string LastVerbExecutedOn = "http://schemas.microsoft.com/mapi/proptag/x10820040";

            public const string IconIndex = "http://schemas.microsoft.com/mapi/proptag/x10800003";
        }

        #endregion Item

        #region Dav

        /// <summary>
        /// Both names here are formed from Namespaces.Dav followed by a local name.
        /// </summary>
        public static class Dav
        {
            /// <summary>
            /// Specifies whether this resource is represented as a collection
            /// </summary>
            public const string IsFolder = "DAV:isfolder";

            /// <summary>
            /// Hidden
            /// </summary>
            public const string IsHidden = "DAV:ishidden";
        }

        #endregion Dav

        #region Message

        /// <summary>
        /// Sender and From are separate httpmail names. To, Cc and Bcc equal the appointment
        /// attendee constants, and ResponseRequested equals Appointment.IsResponseRequested.
        /// </summary>
        public static class Message
        {
            public const string Sender = "urn:schemas:httpmail:sender";
            public const string From = "urn:schemas:httpmail:from";
            public const string To = "urn:schemas:httpmail:to";
            public const string Cc = "urn:schemas:httpmail:cc";
            public const string Bcc = "urn:schemas:httpmail:bcc";
            public const string ReplyTo = "urn:schemas:httpmail:replyto";
            public const string Read = "urn:schemas:httpmail:read";

            /// <summary>
            /// From here to the end of the group, every name is a proptag under
            /// Namespaces.MapiPropTag.
            /// </summary>
            public const string ConversationIndex = "http://schemas.microsoft.com/mapi/proptag/x710102";
            public const string ResponseRequested = "http://schemas.microsoft.com/mapi/proptag/x63000b";
            public const string ReadReceiptRequested = "http://schemas.microsoft.com/mapi/proptag/x29000b";
            public const string DeliveryReceiptRequested = "http://schemas.microsoft.com/mapi/proptag/x23000b";

            public const string ConversationTopic = "http://schemas.microsoft.com/mapi/proptag/x70001f";
            public const string InternetMessageId = "http://schemas.microsoft.com/mapi/proptag/x1035001f";
            public const string References = "http://schemas.microsoft.com/mapi/proptag/x1039001f";

            public const string SpamConfidenceLevel = "http://schemas.microsoft.com/mapi/proptag/x40760003";
            public const string InternetMessageHeader = "http://schemas.microsoft.com/mapi/proptag/x7d001f";
        }

        #endregion Message

        #region Contacts

        /// <summary>
        /// The core name, job and phone fields are proptags. The e-mail slots, Yomi names, IM
        /// address, postal address index and business address fields are Address-set IDs
        /// (PropertySets.Address). Companies and Mileage are Common-set IDs and equal
        /// Task.Companies and Task.Mileage.
        /// </summary>
        public static class Contact
        {
            public const string FileAs = "urn:schemas:contacts:fileas";
            public const string FileAsMapping = "urn:schemas:contacts:fileasid";
            public const string DisplayName = "http://schemas.microsoft.com/mapi/proptag/x3001001f";
            public const string GivenName = "http://schemas.microsoft.com/mapi/proptag/x3a06001f";
            public const string Initials = "http://schemas.microsoft.com/mapi/proptag/x3a0a001f";
            public const string MiddleName = "http://schemas.microsoft.com/mapi/proptag/x3a44001f";
            public const string NickName = "http://schemas.microsoft.com/mapi/proptag/x3a4f001f";
            public const string JobTitle = "http://schemas.microsoft.com/mapi/proptag/x3a17001f";
            public const string Prefix = "http://schemas.microsoft.com/mapi/proptag/x3a45001f";
            public const string Surname = "http://schemas.microsoft.com/mapi/proptag/x3a11001f";
            public const string YomiFirstName = "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/0x802c";
            public const string YomiLastName = "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/0x802d";
            public const string CompanyName = "http://schemas.microsoft.com/mapi/proptag/x3a16001f";

            /// <summary>
            /// The three e-mail slots follow one layout in the Address set. Slot 1 uses 0x8080,
            /// 0x8082 and 0x8083 for display name, address type and address. Slot 2 uses 0x8090,
            /// 0x8092 and 0x8093, and slot 3 uses 0x80a0, 0x80a2 and 0x80a3.
            /// </summary>
            public const string Email1DisplayName = "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/0x8080";
            public const string Email1AddressType = "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/0x8082";
            public const string Email1EmailAddress = "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/0x8083";
            public const string Email2DisplayName = "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/0x8090";
            public const string Email2AddressType = "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/0x8092";
            public const string Email2EmailAddress = "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/0x8093";
            public const string Email3DisplayName = "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/0x80a0";
            public const string Email3AddressType = "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/0x80a2";
            public const string Email3EmailAddress = "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/0x80a3";

            /// <summary>
            /// The home address fields are proptags, as are the Other fields below, while the
            /// Business fields further down are Address-set IDs. Code that builds or groups these
            /// names by prefix therefore cannot treat the three address blocks alike.
            /// </summary>
            public const string HomeAddressCity = "http://schemas.microsoft.com/mapi/proptag/x3a59001f";
            public const string HomeAddressCountry = "http://schemas.microsoft.com/mapi/proptag/x3a5a001f";
            public const string HomePostalCode = "http://schemas.microsoft.com/mapi/proptag/x3a5b001f";
            public const string HomePostOfficeBox = "http://schemas.microsoft.com/mapi/proptag/x3a5e001f";
            public const string HomeStateOrProvince = "http://schemas.microsoft.com/mapi/proptag/x3a5c001f";
            public const string HomeStreet = "http://schemas.microsoft.com/mapi/proptag/x3a5d001f";
            /// <summary>
            /// Holds the same string as HomeFax further down, so both constants name one property.
            /// </summary>
            public const string HomeFaxNumber = "http://schemas.microsoft.com/mapi/proptag/x3a25001f";

            public const string OtherCity = "http://schemas.microsoft.com/mapi/proptag/x3a5f001f";
            public const string OtherCountry = "http://schemas.microsoft.com/mapi/proptag/x3a60001f";
            public const string OtherPostalCode = "http://schemas.microsoft.com/mapi/proptag/x3a61001f";
            public const string OtherPostOfficeBox = "http://schemas.microsoft.com/mapi/proptag/x3a64001f";
            public const string OtherStateOrProvince = "http://schemas.microsoft.com/mapi/proptag/x3a62001f";
            public const string OtherStreet = "http://schemas.microsoft.com/mapi/proptag/x3a63001f";

            /// <summary>
            /// The business address block uses Address-set IDs 0x8045 to 0x804A, unlike the proptag
            /// home and other blocks.
            /// </summary>
            public const string BusinessCity = "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/0x8046";
            public const string BusinessCountry = "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/0x8049";
            public const string BusinessPostalCode = "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/0x8048";
            public const string BusinessPostOfficeBox = "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/0x804A";
            public const string BusinessStateOrProvince = "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/0x8047";
            public const string BusinessStreet = "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/0x8045";

            /// <summary>
            /// Every phone and fax entry from here to TtyTddPhone is a proptag under
            /// Namespaces.MapiPropTag.
            /// </summary>
            public const string AssistantPhone = "http://schemas.microsoft.com/mapi/proptag/x3a2e001f";
            public const string OtherFax = "http://schemas.microsoft.com/mapi/proptag/x3a23001f";
            public const string BusinessFax = "http://schemas.microsoft.com/mapi/proptag/x3a24001f";
            public const string BusinessPhone = "http://schemas.microsoft.com/mapi/proptag/x3a08001f";
            public const string BusinessPhone2 = "http://schemas.microsoft.com/mapi/proptag/x3a1b001f";
            public const string Callback = "http://schemas.microsoft.com/mapi/proptag/x3a02001f";
            public const string CarPhone = "http://schemas.microsoft.com/mapi/proptag/x3a1e001f";
            public const string CompanyMainPhone = "http://schemas.microsoft.com/mapi/proptag/x3a57001f";
            public const string HomeFax = "http://schemas.microsoft.com/mapi/proptag/x3a25001f";
            public const string HomePhone = "http://schemas.microsoft.com/mapi/proptag/x3a09001f";
            public const string HomePhone2 = "http://schemas.microsoft.com/mapi/proptag/x3a2f001f";
            public const string Isdn = "http://schemas.microsoft.com/mapi/proptag/x3a2d001f";
            public const string MobilePhone = "http://schemas.microsoft.com/mapi/proptag/x3a1c001f";
            public const string OtherTelephone = "http://schemas.microsoft.com/mapi/proptag/x3a1f001f";
            public const string Pager = "http://schemas.microsoft.com/mapi/proptag/x3a21001f";
            public const string PrimaryPhone = "http://schemas.microsoft.com/mapi/proptag/x3a1a001f";
            public const string RadioPhone = "http://schemas.microsoft.com/mapi/proptag/x3a1d001f";
            public const string Telex = "http://schemas.microsoft.com/mapi/proptag/x3a2c001f";
            public const string TtyTddPhone = "http://schemas.microsoft.com/mapi/proptag/x3a4b001f";

            public const string AssistantName = "http://schemas.microsoft.com/mapi/proptag/x3a30001f";
            public const string Birthday = "http://schemas.microsoft.com/mapi/proptag/x3a420040";
            public const string BusinessHomepage = "http://schemas.microsoft.com/mapi/proptag/x3a51001f";
            public const string Children = "http://schemas.microsoft.com/mapi/proptag/x3a58101f";
            public const string Companies = "http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/0x8539";
            public const string Department = "http://schemas.microsoft.com/mapi/proptag/x3a18001f";
            public const string Generation = "http://schemas.microsoft.com/mapi/proptag/x3a05001f";
            public const string IMAddress = "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/0x8062";
            public const string Manager = "http://schemas.microsoft.com/mapi/proptag/x3a4e001f";
            public const string Mileage = "http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/0x8534";
            public const string OfficeLocation = "http://schemas.microsoft.com/mapi/proptag/x3a0d001f";
            public const string PostalAddressIndex = "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/0x8022";
            public const string Profession = "http://schemas.microsoft.com/mapi/proptag/x3a46001f";
            public const string SpouseName = "http://schemas.microsoft.com/mapi/proptag/x3a48001f";
            public const string WeddingAnniversary = "http://schemas.microsoft.com/mapi/proptag/x3a410040";
        }

        #endregion Contacts

        #region Security

        /// <summary>
        /// Holds one exchange-namespace name and two proptags for reading or setting access-control
        /// data on folders and objects.
        /// </summary>
        public static class Security
        {
            /// <summary>
            /// To be able to attach to Calendar folder, this property must be set. It requres Exchange 2003
            /// </summary>
            public const string NTSecurityDescriptor = "http://schemas.microsoft.com/exchange/ntsecuritydescriptor";

            /// <summary>
            /// PidTagAccessControlListThe subset of rights on the folder that the user has both the privilege and permission to use
            /// </summary>
            public const string PR_ACL_Table = "http://schemas.microsoft.com/mapi/proptag/x3fe0000d";

            /// <summary>
            /// PR_NT_SECURITY_DESCRIPTOR
            /// Specifies the Windows NT security descriptor associated with the object
            /// </summary>
            public const string PR_NT_Security_Descriptor = "http://schemas.microsoft.com/mapi/proptag/x0e270102";
        }

        #endregion Security
    }

    /// <summary>
    /// Holds the prefixes the property names above are built from, and appending a local name gives
    /// a full name. For example, HttpMail + "subject" equals NamedProperties.Item.Subject, Mapi +
    /// "proptag/" equals MapiPropTag, and Exchange + "security/" equals ExchangeSecurity.
    /// </summary>
    public static class Namespaces
    {
        public const string Dav = "DAV:";
        public const string Exchange = "http://schemas.microsoft.com/exchange/";
        public const string DataType = "urn:uuid:c2f41010-65b3-11d1-a29f-00aa00c14882/";
        public const string Xml = "xml:";
        /// <summary>
        /// Equals Exchange followed by events/, so any name under it also starts with the Exchange
        /// prefix.
        /// </summary>
        public const string ExchangeEvents = "http://schemas.microsoft.com/exchange/events/";
        public const string WebDavReplication = "http://schemas.microsoft.com/repl/";
        public const string ExchangeSecurity = "http://schemas.microsoft.com/exchange/security/";
        public const string Mapi = "http://schemas.microsoft.com/mapi/";
        /// <summary>
        /// Each proptag constant in NamedProperties starts with this prefix, followed by x or 0x
        /// and a hexadecimal tag.
        /// </summary>
        public const string MapiPropTag = "http://schemas.microsoft.com/mapi/proptag/";
        public const string Calendar = "urn:schemas:calendar:";
        public const string Contacts = "urn:schemas:contacts:";
        public const string HttpMail = "urn:schemas:httpmail:";
        public const string MailHeader = "urn:schemas:mailheader:";

        /// <summary>
        /// Each entry is Mapi + "id/" + a braced GUID + "/", and appending a hex ID gives a
        /// named-property name. For example, Appointment + "0x820d" equals
        /// NamedProperties.Appointment.Starttime, and Common + "0x8517" equals both Task.UtcDueDate
        /// and Task.EndDate.
        /// </summary>
        public static class PropertySets
        {
            public const string Common = "http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/";
            public const string Tasks = "http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/";
            public const string Address = "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/";
            public const string Appointment = "http://schemas.microsoft.com/mapi/id/{00062002-0000-0000-C000-000000000046}/";
            /// <summary>
            /// Appointment.When and Appointment.IsException are built on this prefix.
            /// </summary>
            public const string Meeting = "http://schemas.microsoft.com/mapi/id/{6ED8DA90-450B-101B-98DA-00AA003F1305}/";
        }
    }
}
