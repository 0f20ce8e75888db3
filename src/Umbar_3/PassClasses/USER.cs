/*
 * Describes one user record: Rootobject carries scalar fields plus references to nineteen small
 * nested types, and none of these classes has any behavior. Sixteen of the nested types hold
 * exactly UUID, title and metaClass, while Timezone, System_Icon and Loctimezone also add a code
 * string. The id property is named UUID in upper case and collections are arrays rather than
 * List<T>, so they have a fixed length once set. Code written against the lowercase uuid classes
 * elsewhere won't compile against these types. Unset properties stay null or false.
 */
namespace Umbar_3.PassClasses
{
    public partial class NSD_Classes
    {
        public class User
        {
            public class Rootobject
            {
                /// <summary>
                /// parent, headOU, postElement and location each hold a single reference object,
                /// while the typed collection properties hold arrays of the same three-field shape.
                /// </summary>
                public Parent parent { get; set; }
                public string emailAddition { get; set; }
                public object loginSave { get; set; }
                /// <summary>
                /// object[] properties accept elements of any type, so each element's runtime type
                /// must be checked before it is read.
                /// </summary>
                public object[] userToApr { get; set; }
                public object locationText { get; set; }
                public string HPUserRole { get; set; }
                public object[] all_Group { get; set; }
                public string userid { get; set; }
                /// <summary>
                /// number is typed object here, whereas MyRequest.Root.number is an int.
                /// </summary>
                public object number { get; set; }
                public object[] listDoneReq { get; set; }
                public string orgType { get; set; }
                public string password { get; set; }
                public object secGrpNumber { get; set; }
                public object vip { get; set; }
                public object[] nestedSecGrp { get; set; }
                /// <summary>
                /// isEmployeeLocked and isEmployeeActive are independent bools, and nothing here
                /// keeps them consistent with each other or with removed.
                /// </summary>
                public bool isEmployeeLocked { get; set; }
                public object secGrpDescript { get; set; }
                public object[] secGrpMembers { get; set; }
                /// <summary>
                /// Team exposes only UUID, title and metaClass, so it has no place to store
                /// anything beyond those three fields.
                /// </summary>
                public Team[] teams { get; set; }
                public object personChefID { get; set; }
                public object[] listScSubs { get; set; }
                public object[] contract { get; set; }
                public object[] templates { get; set; }
                public object[] employeeSecGroups { get; set; }
                public object secGrpIMTeam { get; set; }
                public object[] listPpr { get; set; }
                public object priority { get; set; }
                public object serviceTime { get; set; }
                public object secGrpContract { get; set; }
                public object secGrpTimeZone { get; set; }
                /// <summary>
                /// VIPCompany2 is an object array, while VIPCompany further down is a bool and vip
                /// is an object. These are three unrelated members, and nothing here keeps them
                /// linked.
                /// </summary>
                public object[] VIPCompany2 { get; set; }
                public Listscmyresp[] listScMyResp { get; set; }
                public string EMAILOUT { get; set; }
                public object immHeadUser { get; set; }
                public object secGrpHeadStri { get; set; }
                public string lastName { get; set; }
                public object employeeID { get; set; }
                /// <summary>
                /// lastLoginDate, creationDate and lastModifiedDate are strings, while removalDate
                /// is object, so any date arithmetic needs parsing first.
                /// </summary>
                public string lastLoginDate { get; set; }
                public string login { get; set; }
                public string SVR { get; set; }
                public Listpractcompl[] listPractCompl { get; set; }
                public Listscrespcont[] listScRespCont { get; set; }
                public string uniqCode { get; set; }
                public object[] repl { get; set; }
                /// <summary>
                /// email is typed object while emailAddition and EMAILOUT are strings, so email
                /// needs a runtime type check before it is used as text.
                /// </summary>
                public object email { get; set; }
                /// <summary>
                /// Phone fields mix types: mobilePhoneNumber, homePhoneNumber and homePhone are
                /// object, while cityPhoneNumber and internalPhoneNumber are strings.
                /// </summary>
                public object mobilePhoneNumber { get; set; }
                public bool performer { get; set; }
                public object secGrpCalendar { get; set; }
                public object[] ci { get; set; }
                public object dateOfBirth { get; set; }
                public object immediateSupervisor { get; set; }
                public object iterNum { get; set; }
                public object privateCode { get; set; }
                /// <summary>
                /// Listdone has the same three properties as Team and Listreport but is a distinct
                /// type, so an array of one can't be assigned to a property typed as another.
                /// </summary>
                public Listdone[] listDone { get; set; }
                public object[] userToEsc { get; set; }
                public bool removed { get; set; }
                public object dwpNeg { get; set; }
                public object innEmployee { get; set; }
                public object commentAuthorAlias { get; set; }
                public object homePhoneNumber { get; set; }
                public object[] folders { get; set; }
                public bool isEmployeeActive { get; set; }
                public object[] myCalend { get; set; }
                public object dn { get; set; }
                public string phonesIndex { get; set; }
                public object secGrpLead { get; set; }
                public string post { get; set; }
                public Listreport[] listReports { get; set; }
                public object[] functionalRole { get; set; }
                /// <summary>
                /// Myrequest here is User.Myrequest, a three-field reference, not
                /// NSD_Classes.MyRequest. The two names differ only in letter case, so a one-letter
                /// change swaps the type being referenced.
                /// </summary>
                public Myrequest[] myRequests { get; set; }
                public string cityPhoneNumber { get; set; }
                public object denyReclass { get; set; }
                public object[] prbGrpLeader { get; set; }
                public string UUID { get; set; }
                public string SPZ { get; set; }
                public string operatorId { get; set; }
                public object[] image { get; set; }
                public object[] teamsDispatch { get; set; }
                public object author { get; set; }
                public string internalPhoneNumber { get; set; }
                public object homePhone { get; set; }
                public object[] replaceable { get; set; }
                public object[] dispTeamsDep { get; set; }
                public object mtoIsExternal { get; set; }
                public string creationDate { get; set; }
                public Loctimezone[] locTimeZone { get; set; }
                public bool VIPCompany { get; set; }
                public string firstName { get; set; }
                /// <summary>
                /// license is the only array here typed string[]; the others are object[] or arrays
                /// of the nested types.
                /// </summary>
                public string[] license { get; set; }
                public object secGrpUniq { get; set; }
                public bool employeeForIntegration { get; set; }
                public Myrequestcont[] myRequestCont { get; set; }
                public Recipientagreement[] recipientAgreements { get; set; }
                public Secgroup[] secGroups { get; set; }
                /// <summary>
                /// metaClass, on Rootobject and on every nested type, is a plain string that is not
                /// tied to the C# type holding it.
                /// </summary>
                public string metaClass { get; set; }
                public string FKCOMPANYTYPE { get; set; }
                /// <summary>
                /// timezone holds one Timezone while locTimeZone holds an array of Loctimezone, and
                /// nothing here keeps the two in step.
                /// </summary>
                public Timezone timezone { get; set; }
                public string INN { get; set; }
                public string title { get; set; }
                public string idHolder { get; set; }
                public object[] respTeamsDep { get; set; }
                public object attendWork { get; set; }
                public object sip { get; set; }
                public string lastModifiedDate { get; set; }
                public object ou { get; set; }
                public Listscactiv[] listScActiv { get; set; }
                public object[] negoDoneList { get; set; }
                public Listallreq[] listAllReq { get; set; }
                public object room { get; set; }
                public Headou headOU { get; set; }
                public object[] respArticles { get; set; }
                /// <summary>
                /// System_Icon has the same four properties as Timezone and Loctimezone but is a
                /// separate type.
                /// </summary>
                public System_Icon system_icon { get; set; }
                public object removalDate { get; set; }
                public Postelement postElement { get; set; }
                public object mtoFolder { get; set; }
                /// <summary>
                /// firstName, middleName and lastName are separate strings beside title; nothing
                /// here builds title from them or keeps them in agreement.
                /// </summary>
                public string middleName { get; set; }
                public Location location { get; set; }
                public string HPDEFAULTFOLDE { get; set; }
                public object[] negotTaskList { get; set; }
                public object snils { get; set; }
                public object poibId { get; set; }
            }

            /// <summary>
            /// Parent, like Headou, Postelement and Location, is used as a single-object reference
            /// rather than as an array element.
            /// </summary>
            public class Parent
            {
                public string UUID { get; set; }
                public string title { get; set; }
                public string metaClass { get; set; }
            }

            public class Timezone
            {
                public string UUID { get; set; }
                public string title { get; set; }
                public string metaClass { get; set; }
                public string code { get; set; }
            }

            public class Headou
            {
                public string UUID { get; set; }
                public string title { get; set; }
                public string metaClass { get; set; }
            }

            public class System_Icon
            {
                public string UUID { get; set; }
                public string title { get; set; }
                public string metaClass { get; set; }
                public string code { get; set; }
            }

            public class Postelement
            {
                public string UUID { get; set; }
                public string title { get; set; }
                public string metaClass { get; set; }
            }

            public class Location
            {
                public string UUID { get; set; }
                public string title { get; set; }
                public string metaClass { get; set; }
            }

            public class Team
            {
                public string UUID { get; set; }
                public string title { get; set; }
                public string metaClass { get; set; }
            }

            public class Listscmyresp
            {
                public string UUID { get; set; }
                public string title { get; set; }
                public string metaClass { get; set; }
            }

            public class Listpractcompl
            {
                public string UUID { get; set; }
                public string title { get; set; }
                public string metaClass { get; set; }
            }

            public class Listscrespcont
            {
                public string UUID { get; set; }
                public string title { get; set; }
                public string metaClass { get; set; }
            }

            public class Listdone
            {
                public string UUID { get; set; }
                public string title { get; set; }
                public string metaClass { get; set; }
            }

            public class Listreport
            {
                public string UUID { get; set; }
                public string title { get; set; }
                public string metaClass { get; set; }
            }

            public class Myrequest
            {
                public string UUID { get; set; }
                public string title { get; set; }
                public string metaClass { get; set; }
            }

            /// <summary>
            /// Loctimezone repeats Timezone's four properties under a separate type, so moving data
            /// between the single timezone and the locTimeZone array means copying the fields one
            /// by one.
            /// </summary>
            public class Loctimezone
            {
                public string UUID { get; set; }
                public string title { get; set; }
                public string metaClass { get; set; }
                public string code { get; set; }
            }

            public class Myrequestcont
            {
                public string UUID { get; set; }
                public string title { get; set; }
                public string metaClass { get; set; }
            }

            /// <summary>
            /// Recipientagreement has the same three fields as Secgroup and Listscactiv, yet each
            /// is a distinct type that can't be substituted for the others.
            /// </summary>
            public class Recipientagreement
            {
                public string UUID { get; set; }
                public string title { get; set; }
                public string metaClass { get; set; }
            }
            public class Secgroup
            {
                public string UUID { get; set; }
                public string title { get; set; }
                public string metaClass { get; set; }
            }
            public class Listscactiv
            {
                public string UUID { get; set; }
                public string title { get; set; }
                public string metaClass { get; set; }
            }

            /// <summary>
            /// Listallreq, like every nested type here, has no explicit constructor, so a new
            /// instance starts with all three strings null.
            /// </summary>
            public class Listallreq
            {
                public string UUID { get; set; }
                public string title { get; set; }
                public string metaClass { get; set; }
            }
        }
    }
}
