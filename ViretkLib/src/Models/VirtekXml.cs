/*
 * Maps a building material markup XML document onto classes that XmlSerializer reads and writes.
 * The root holds one HEADER_DATA, followed by repeated STRUCTURE_DATA and MEMBER_DATA elements.
 * Each member carries its dimensions as a number plus a UNITS attribute, and optional lists of
 * side-1 attachments, labels and markings. Yes/no fields are kept as raw strings so they
 * round-trip unchanged, and each has a get-only bool property that reads the string but is not
 * serialized. VtkResult gathers error messages instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace ViretkLib.Models
{
    public class VirtekXml
    {

    }
    /// <summary>
    /// Job and sender metadata. Every field is a plain string, including DATE and TIME, so no date
    /// parsing or formatting happens here and the text is written exactly as it was assigned.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "HEADER_DATA")]
    public class HEADERDATA
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "SENDING_PROGRAM")]
        public string SENDINGPROGRAM { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "COMPANY")]
        public string COMPANY { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "AUTHOR")]
        public string AUTHOR { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "DATE")]
        public string DATE { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "TIME")]
        public string TIME { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "JOB_NAME")]
        public string JOBNAME { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "CUSTOMER")]
        public string CUSTOMER { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "ADDRESS")]
        public string ADDRESS { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "JOB_SITE")]
        public string JOBSITE { get; set; }
    }

    /// <summary>
    /// Because XmlElement sits on a List, each id becomes a repeated MEMBER_ID sibling with no
    /// extra wrapper, e.g.
    /// &lt;MEMBERS&gt;&lt;MEMBER_ID&gt;A&lt;/MEMBER_ID&gt;&lt;MEMBER_ID&gt;B&lt;/MEMBER_ID&gt;&lt;/MEMBERS&gt;.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "MEMBERS")]
    public class MEMBERS
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "MEMBER_ID")]
        public List<string> MEMBERID { get; set; } = new List<string>();
    }

    /// <summary>
    /// One structure entry. Its numeric fields are doubles, so XmlSerializer throws while reading
    /// if one of those elements holds text that is not a number, and the whole document fails to
    /// load.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "STRUCTURE_DATA")]
    public class STRUCTUREDATA
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "STRUCTURE_ID")]
        public string STRUCTUREID { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "MEMBER_QTY")]
        public double MEMBERQTY { get; set; }
        /// <summary>
        /// Initialised so that a freshly built structure writes an empty &lt;MEMBERS /&gt; element.
        /// A null value would drop the element from the output.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "MEMBERS")]
        public MEMBERS MEMBERS { get; set; } = new MEMBERS();
        /// <summary>
        /// Defaults to "NO", which IsExterior reads as false. Any other text is kept as given.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "EXTERIOR")]
        public string EXTERIOR { get; set; } = "NO";

        /// <summary>
        /// Get-only, so XmlSerializer skips it. Null or empty gives false. Otherwise the lowercased
        /// text must equal y, true or yes: "YES" gives true, while "N" or "1" gives false.
        /// </summary>
        public bool IsExterior
        {
            get
            {
                try
                {
                    var val = EXTERIOR;
                    if (string.IsNullOrEmpty(val))
                    {
                        return false;
                    }
                    return val.ToLower() == "y"
                        || val.ToLower() == "true"
                        || val.ToLower() == "yes";
                }
                catch (Exception)
                {

                }
                return false;
            }
        }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "LOAD_BEARING")]
        public string LOADBEARING { get; set; } = "NO";
        /// <summary>
        /// Same rule as IsExterior, applied to LOADBEARING.
        /// </summary>
        public bool IsLoadBearing
        {
            get
            {
                try
                {
                    var val = LOADBEARING;
                    if (string.IsNullOrEmpty(val))
                    {
                        return false;
                    }
                    return val.ToLower() == "y"
                        || val.ToLower() == "true"
                        || val.ToLower() == "yes";
                }
                catch (Exception)
                {

                }
                return false;
            }
        }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "BUNDLE_SEQ")]
        public double BUNDLESEQ { get; set; }
        /// <summary>
        /// A string defaulting to "1", unlike the numeric BUNDLESEQ.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "BUNDLE_NAME")]
        public string BUNDLENAME { get; set; } = "1";
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "ROW_NUMBER")]
        public double ROWNUMBER { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "NUMBER_WITHIN_ROW")]
        public double NUMBERWITHINROW { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "PO_NUMBER")]
        public double PONUMBER { get; set; }
        /// <summary>
        /// Defaults to "N" here, where EXTERIOR uses "NO". Both read as false through the bool
        /// accessors.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "IS_RAKED_WALL")]
        public string ISRAKEDWALL { get; set; } = "N";
        /// <summary>
        /// Same y/true/yes test as IsExterior.
        /// </summary>
        public bool IsRakedWall
        {
            get
            {
                try
                {
                    var val = ISRAKEDWALL;
                    if (string.IsNullOrEmpty(val))
                    {
                        return false;
                    }
                    return val.ToLower() == "y"
                        || val.ToLower() == "true"
                        || val.ToLower() == "yes";
                }
                catch (Exception)
                {

                }
                return false;
            }
        }
        /// <summary>
        /// Plain text rather than a double or HEIGHT object, so no UNITS attribute is written and
        /// the value is never parsed.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "PANEL_HEIGHT")]
        public string PANELHEIGHT { get; set; }
        /// <summary>
        /// The four holdbacks are doubles that are 0 unless set or read from the file.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "SHEATHING_LEFT_HOLDBACK")]
        public double SHEATHINGLEFTHOLDBACK { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "SHEATHING_RIGHT_HOLDBACK")]
        public double SHEATHINGRIGHTHOLDBACK { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "SHEATHING_TOP_HOLDBACK")]
        public double SHEATHINGTOPHOLDBACK { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "SHEATHING_BOTTOM_HOLDBACK")]
        public double SHEATHINGBOTTOMHOLDBACK { get; set; }
        /// <summary>
        /// SHEATHING, SHEATHING_NUM and SHEATHING_QTY are three separate flat lists written
        /// directly inside STRUCTURE_DATA: first all SHEATHING elements, then all SHEATHING_NUM,
        /// then all SHEATHING_QTY, in the order they are declared. Nothing here checks that the
        /// three lists have the same length.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "SHEATHING")]
        public List<string> SHEATHING { get; set; } = new List<string>();
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "SHEATHING_NUM")]
        public List<double> SHEATHINGNUM { get; set; } = new List<double>();
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "SHEATHING_QTY")]
        public List<double> SHEATHINGQTY { get; set; } = new List<double>();
    }

    /// <summary>
    /// The number is the element text and the unit is an attribute, e.g. &lt;HEIGHT
    /// UNITS="IMPERIAL"&gt;3.5&lt;/HEIGHT&gt;. UNITS defaults to IMPERIAL.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "HEIGHT")]
    public class HEIGHT
    {
        [System.Xml.Serialization.XmlTextAttribute()]
        public double Value { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "UNITS")]
        public string UNITS { get; set; } = "IMPERIAL";
    }

    /// <summary>
    /// UNITS has no default here, so it stays null and XmlSerializer leaves the attribute out,
    /// giving just &lt;WIDTH&gt;1.5&lt;/WIDTH&gt; unless a unit is assigned.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "WIDTH")]
    public class WIDTH
    {
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "UNITS")]
        public string UNITS { get; set; }
        [System.Xml.Serialization.XmlTextAttribute()]
        public double Value { get; set; }
    }

    /// <summary>
    /// Same shape as HEIGHT, with UNITS defaulting to IMPERIAL.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "ACTUAL_HEIGHT")]
    public class ACTUALHEIGHT
    {
        [System.Xml.Serialization.XmlTextAttribute()]
        public double Value { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "UNITS")]
        public string UNITS { get; set; } = "IMPERIAL";
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "ACTUAL_WIDTH")]
    public class ACTUALWIDTH
    {
        [System.Xml.Serialization.XmlTextAttribute()]
        public double Value { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "UNITS")]
        public string UNITS { get; set; } = "IMPERIAL";
    }

    /// <summary>
    /// Same value-plus-UNITS shape as HEIGHT.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "LENGTH")]
    public class LENGTH
    {
        [System.Xml.Serialization.XmlTextAttribute()]
        public double Value { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "UNITS")]
        public string UNITS { get; set; } = "IMPERIAL";
    }

    /// <summary>
    /// Position element shared by ATTACHMENT, LABEL and MARKING, with the same value-plus-UNITS
    /// shape and the IMPERIAL default.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "DISTANCE")]
    public class DISTANCE
    {
        [System.Xml.Serialization.XmlTextAttribute()]
        public double Value { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "UNITS")]
        public string UNITS { get; set; } = "IMPERIAL";
    }

    /// <summary>
    /// One attachment point on a member. The DISTANCE object is created up front, so it is always
    /// written even if never set. DISTANCEFROMFRONT is a separate plain double.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "ATTACHMENT")]
    public class ATTACHMENT
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "MEMBER_ID")]
        public string MEMBERID { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "DISTANCE_FROM_FRONT")]
        public double DISTANCEFROMFRONT { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "DISTANCE")]
        public DISTANCE DISTANCE { get; set; } = new DISTANCE();
        /// <summary>
        /// A free-text string defaulting to "N". No bool accessor reads it.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "ORIENTATION")]
        public string ORIENTATION { get; set; } = "N";
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "IS_PART_OF_JUNCTION")]
        public string ISPARTOFJUNCTION { get; set; } = "N";
        /// <summary>
        /// Same y/true/yes test as the structure flags. The default "N" reads as false.
        /// </summary>
        public bool IsPartOfJunction
        {
            get
            {
                try
                {
                    var val = ISPARTOFJUNCTION;
                    if (string.IsNullOrEmpty(val))
                    {
                        return false;
                    }
                    return val.ToLower() == "y"
                        || val.ToLower() == "true"
                        || val.ToLower() == "yes";
                }
                catch (Exception)
                {
                }
                return false;
            }
        }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "IS_ATTACHED_PARALLEL")]
        public string ISATTACHEDPARALLEL { get; set; } = "N";
        /// <summary>
        /// Same test applied to ISATTACHEDPARALLEL.
        /// </summary>
        public bool IsAttachedParallel
        {
            get
            {
                try
                {
                    var val = ISATTACHEDPARALLEL;
                    if (string.IsNullOrEmpty(val))
                    {
                        return false;
                    }
                    return val.ToLower() == "y"
                        || val.ToLower() == "true"
                        || val.ToLower() == "yes";
                }
                catch (Exception)
                {
                }
                return false;
            }
        }
        /// <summary>
        /// Defaults to 2 when neither code nor the file sets it.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "SIDE")]
        public double SIDE { get; set; } = 2;
    }

    /// <summary>
    /// Wrapper whose ATTACHMENT items are written as repeated sibling elements.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "SIDE_1_ATTACH")]
    public class SIDE1ATTACH
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "ATTACHMENT")]
        public List<ATTACHMENT> ATTACHMENT { get; set; } = new List<ATTACHMENT>();
    }

    /// <summary>
    /// One member. HEIGHT through LENGTH are created up front, so they are always written.
    /// SIDE1ATTACH, SIDE1LABELS and SIDE1MARKINGS start null, so their elements are left out unless
    /// assigned.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "MEMBER_DATA")]
    public class MEMBERDATA
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "MEMBER_ID")]
        public string MEMBERID { get; set; }
        /// <summary>
        /// Defaults to "YES", so IsACutMember is true for a new member until the text is changed.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "CUT_MEMBER")]
        public string CUTMEMBER { get; set; } = "YES";
        /// <summary>
        /// Null or empty gives false; otherwise the text must lowercase to y, true or yes.
        /// </summary>
        public bool IsACutMember
        {
            get
            {
                try
                {
                    var val = CUTMEMBER;
                    if (string.IsNullOrEmpty(val))
                    {
                        return false;
                    }
                    return val.ToLower() == "y"
                        || val.ToLower() == "true"
                        || val.ToLower() == "yes";
                }
                catch (Exception)
                {

                }
                return false;
            }
        }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "TYPE")]
        public string TYPE { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "NAME")]
        public string NAME { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "DESCRIPTION")]
        public string DESCRIPTION { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "START_CUT_ANG")]
        public double STARTCUTANG { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "END_CUT_ANG")]
        public double ENDCUTANG { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "START_CUT_ELEV_ANG")]
        public double STARTCUTELEVANG { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "END_CUT_ELEV_ANG")]
        public double ENDCUTELEVANG { get; set; }
        /// <summary>
        /// Has no default here, unlike the structure's ISRAKEDWALL, so a new member holds null,
        /// which IsRakedWall reads as false.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "IS_RAKED_WALL")]
        public string ISRAKEDWALL { get; set; }
        /// <summary>
        /// Same string-to-bool rule as IsACutMember.
        /// </summary>
        public bool IsRakedWall
        {
            get
            {
                try
                {
                    var val = ISRAKEDWALL;
                    if (string.IsNullOrEmpty(val))
                    {
                        return false;
                    }
                    return val.ToLower() == "y"
                        || val.ToLower() == "true"
                        || val.ToLower() == "yes";
                }
                catch (Exception)
                {
                }
                return false;
            }
        }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "HEIGHT")]
        public HEIGHT HEIGHT { get; set; } = new HEIGHT();
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "WIDTH")]
        public WIDTH WIDTH { get; set; } = new WIDTH();
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "ACTUAL_HEIGHT")]
        public ACTUALHEIGHT ACTUALHEIGHT { get; set; } = new ACTUALHEIGHT();
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "ACTUAL_WIDTH")]
        public ACTUALWIDTH ACTUALWIDTH { get; set; } = new ACTUALWIDTH();
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "LENGTH")]
        public LENGTH LENGTH { get; set; } = new LENGTH();
        /// <summary>
        /// Stored independently of SIDE1ATTACH and not computed from its list. The count and the
        /// list must be set together to agree; the same holds for the label and marking counts.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "SIDE_1_NUM_ATTACH")]
        public double SIDE1NUMATTACH { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "SIDE_1_ATTACH")]
        public SIDE1ATTACH SIDE1ATTACH { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "SIDE_1_NUM_LABELS")]
        public double SIDE1NUMLABELS { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "SIDE_1_LABELS")]
        public SIDE1LABELS SIDE1LABELS { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "SIDE_1_NUM_MARKINGS")]
        public double SIDE1NUMMARKINGS { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "SIDE_1_MARKINGS")]
        public SIDE1MARKINGS SIDE1MARKINGS { get; set; }
    }

    /// <summary>
    /// A text label positioned along the member by DISTANCE.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "LABEL")]
    public class LABEL
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "LABEL_TEXT")]
        public string LABELTEXT { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "DISTANCE")]
        public DISTANCE DISTANCE { get; set; } = new DISTANCE();
    }

    /// <summary>
    /// Wrapper whose LABEL items are written as repeated sibling elements.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "SIDE_1_LABELS")]
    public class SIDE1LABELS
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "LABEL")]
        public List<LABEL> LABEL { get; set; } = new List<LABEL>();
    }
    /// <summary>
    /// A marking id positioned along the member by DISTANCE.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "MARKING")]
    public class MARKING
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "MARKING_ID")]
        public string MARKINGID { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "DISTANCE")]
        public DISTANCE DISTANCE { get; set; } = new DISTANCE();
    }

    /// <summary>
    /// Wrapper whose MARKING items are written as repeated sibling elements.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "SIDE_1_MARKINGS")]
    public class SIDE1MARKINGS
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "MARKING")]
        public List<MARKING> MARKING { get; set; } = new List<MARKING>();
    }

    /// <summary>
    /// Document root. Output order follows the property order: the header, then every
    /// STRUCTURE_DATA, then every MEMBER_DATA, all as direct children with no list wrappers.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "VIRTEK_BUILDING_MATERIAL_MARKUP_LANGUAGE_FILE")]
    public class VIRTEKBUILDINGMATERIALMARKUPLANGUAGEFILE
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "HEADER_DATA")]
        public HEADERDATA HEADERDATA { get; set; } = new HEADERDATA();
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "STRUCTURE_DATA")]
        public List<STRUCTUREDATA> STRUCTUREDATA { get; set; } = new List<STRUCTUREDATA>();
        /// <summary>
        /// The element name MEMBER_DATA governs serialization, not the property name MEMBERDATAS.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "MEMBER_DATA")]
        public List<MEMBERDATA> MEMBERDATAS { get; set; } = new List<MEMBERDATA>();
    }
    /// <summary>
    /// HasErrors is derived from Errors, so adding any message flips it to true. The list has no
    /// setter, but callers can still add to it.
    /// </summary>
    public class VtkResult
    {
        public bool HasErrors => Errors.Count > 0;

        public List<string> Errors { get; } = new List<string>();
    }
}
