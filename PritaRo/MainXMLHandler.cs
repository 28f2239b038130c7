/*
 * Parses an XML document into an array of Product objects. Each DEVICE becomes a Product with
 * documentation folders, LED and symptom value lists, and SYMPTOMGROUP groups; a group holds
 * GROUPSTEP description lines and STEP steps with their SUBSTEP children. Every array keeps
 * document order, numbering starts at "1.", and the first and last item of each list get notFirst
 * and notLast set to 0 while the rest keep 1. Models containing "command" get different numbering
 * and columns for steps and substeps.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Xamarin.Forms;
using System.IO.Compression;

namespace PritaRo
{
    //XMLHandler that handles guided resolution object creation
    //---------------------------------------------------------
    public partial class MainXMLHandler
    {
        /// <summary>
        /// One entry per DEVICE element, in document order, filled by the constructor.
        /// </summary>
        public Product[] products;
        public XDocument xmlDocument;
        /// <summary>
        /// Returns -1 for any text Int32.TryParse rejects, such as "", "abc" or a value beyond int
        /// range, so a real -1 looks the same as a failure.
        /// </summary>
        int ConvertToIntOrDefault(string toConvert)
        {
            int toReturn = -1;
            if (Int32.TryParse(toConvert, out toReturn) == true)
            {
                return toReturn;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// One content line under a step or a group description; step_type decides how content is
        /// read, and the parser sets isImage for "imagefile", "imagefilefull" and "text_image".
        /// </summary>
        public class SubStep
        {
            public string step_type;
            public string number { get; set; }
            public string content { get; set; }
            public int notLast { get; set; }
            public int notFirst { get; set; }
            public bool isImage { get; set; }
            public string imageFile { get; set; }
            public string column { get; set; }
            public string columnSpan { get; set; }
            /// <summary>
            /// Defaults place the line at column 0 spanning 2 columns and unnumbered; command
            /// products move substeps to column 1 with span 1.
            /// </summary>
            public SubStep()
            {
                notLast = 1;
                notFirst = 1;
                isImage = false;
                imageFile = "";
                number = "";
                column = "0";
                columnSpan = "2";
            }
        }

        /// <summary>
        /// One STEP element: the title before '*', an optional image name taken after ':' in the
        /// part after '*', and its substeps.
        /// </summary>
        public class Step
        {
            public string number { get; set; }
            public string img { get; set; }
            public string title { get; set; }
            public int notLast { get; set; }
            public int notFirst { get; set; }
            /// <summary>
            /// Set when the title carries an image part or the step has substeps, so a step with
            /// only an image still counts as having children.
            /// </summary>
            public bool hasChildren { get; set; }
            public SubStep[] sub_steps;
            public string column { get; set; }
            public string columnSpan { get; set; }


            /// <summary>
            /// Defaults put the step in column 1 with span 1; the parser always overwrites number.
            /// </summary>
            public Step()
            {
                hasChildren = false;
                notLast = 1;
                notFirst = 1;
                number = "1.";
                img = "";
                column = "1";
                columnSpan = "1";
            }

        }

        /// <summary>
        /// One SYMPTOMGROUP: title and optional operation code from its title attribute, keywords,
        /// integer lists from the leds and symptoms attributes, steps and description lines.
        /// </summary>
        public class Group
        {
            public string number { get; set; }
            public string title { get; set; }
            public int notLast { get; set; }
            public int notFirst { get; set; }
            /// <summary>
            /// True only when at least one GROUPSTEP exists; description_steps stays null
            /// otherwise, and steps likewise stays null without any STEP.
            /// </summary>
            public bool descriptionPresent { get; set; }
            public string operation_code;
            public string keywords;
            /// <summary>
            /// Parsed from a comma-separated attribute with empty pieces dropped, so "1,,3," gives
            /// {1, 3}.
            /// </summary>
            public int[] leds_pos;
            public int[] symptomps_pos;
            /// <summary>
            /// Returns the group object itself, so readers that work through property paths can
            /// reach the whole group.
            /// </summary>
            public Group groupItself { get; set; }
            public Step[] steps;
            public SubStep[] description_steps;
            public Group()
            {
                groupItself = this;
                descriptionPresent = false;
                notLast = 1;
                notFirst = 1;
                number = "1.";
                operation_code = "";
                title = "";
            }
        }
        public partial class DocFolder
        {
            public int notLast { get; set; }
            public int notFirst { get; set; }
            public string title { get; set; }
            /// <summary>
            /// Stays Guid.Empty unless the parser sets it from a FOLDER's destination_fid
            /// attribute.
            /// </summary>
            public Guid destinationId;
            public DocFolder()
            {
                destinationId = Guid.Empty;
                color = Color.Black;
                notLast = 1;
                notFirst = 1;
            }
        }
        /// <summary>
        /// documentation_folders stays null when the device has no DOCUMENTATION child; leds,
        /// symptoms and groups are always assigned, possibly empty.
        /// </summary>
        public class Product
        {
            public string[] leds;
            public string[] symptoms;
            public Group[] groups;
            public DocFolder[] documentation_folders;
            public string product_type;
        }

        /// <summary>
        /// Throws on malformed XML, on any read attribute that is missing (XElement.Attribute
        /// returns null), on a non-numeric entry in leds or symptoms, on an invalid destination_fid
        /// Guid, and on a step title whose part after '*' has no ':'.
        /// </summary>
        public MainXMLHandler(string xmlToParse)
        {
            xmlDocument = XDocument.Parse(xmlToParse);

            // Descendants searches every depth, so nested DEVICE elements count, and the LED,
            // SYMPTOM, SYMPTOMGROUP, GROUPSTEP, STEP and SUBSTEP lookups below also reach nested
            // elements.
            XElement[] TemplateMainItemsXElement = (xmlDocument.Descendants("DEVICE")).ToArray();
            products = new Product[TemplateMainItemsXElement.Length];
            int prodCount = 0;
            foreach (XElement device_node in TemplateMainItemsXElement)
            {
                products[prodCount] = new Product();

                products[prodCount].product_type = device_node.Attribute("model").Value;

                // Element looks only at direct children and returns the first match, so only one
                // top-level DOCUMENTATION per device is read.
                XElement documentationNode = device_node.Element("DOCUMENTATION");
                if (documentationNode != null)
                {
                    XElement[] doc_folder_nodes = (documentationNode.Descendants("FOLDER")).ToArray();
                    products[prodCount].documentation_folders = new DocFolder[doc_folder_nodes.Length];
                    // Items are compared by reference with First and Last, so three folders give
                    // (notFirst, notLast) pairs (0,1), (1,1), (1,0), and a single folder gives
                    // (0,0).
                    products[prodCount].documentation_folders = doc_folder_nodes.Select((item) =>
                    new DocFolder
                    {
                        notFirst = doc_folder_nodes.First() == item ? 0 : 1,
                        notLast = doc_folder_nodes.Last() == item ? 0 : 1,
                        title = item.Attribute("title").Value,
                        destinationId = new Guid(item.Attribute("destination_fid").Value)
                    }).ToArray();
                }

                // Values keep document order, so positions in leds and symptoms follow the order
                // of the elements in the XML.
                XElement[] led_nodes = (device_node.Descendants("LED")).ToArray();
                products[prodCount].leds = led_nodes.Select((led_node) => led_node.Attribute("value").Value).ToArray();

                XElement[] symptom_nodes = (device_node.Descendants("SYMPTOM")).ToArray();
                products[prodCount].symptoms = symptom_nodes.Select((symptom_node) => symptom_node.Attribute("value").Value).ToArray();

                XElement[] group_nodes = (device_node.Descendants("SYMPTOMGROUP")).ToArray();

                products[prodCount].groups = new Group[group_nodes.Length];

                int groupsCount = 0;
                foreach (XElement element in group_nodes)
                {
                    products[prodCount].groups[groupsCount] = new Group();
                    // A title "A*B" gives operation_code "A" and title "B"; a plain "B" keeps
                    // operation_code ""; with more than one '*', pieces after the second are
                    // dropped.
                    string[] groupTitleSplit = element.Attribute("title").Value.Split('*');
                    if(groupTitleSplit.Length>1)
                    {
                        products[prodCount].groups[groupsCount].title = groupTitleSplit[1];
                        products[prodCount].groups[groupsCount].operation_code = groupTitleSplit[0];
                    }
                    else
                    {
                        products[prodCount].groups[groupsCount].title = groupTitleSplit[0];
                    }
                    
                    products[prodCount].groups[groupsCount].keywords = element.Attribute("keywords").Value;
                    // Group numbers run 1., 2., 3. within each product and restart for the next
                    // one.
                    products[prodCount].groups[groupsCount].number = (groupsCount + 1).ToString() + ".";

                    // Convert.ToInt32 throws FormatException on a piece such as "x", which aborts
                    // the whole constructor.
                    products[prodCount].groups[groupsCount].leds_pos = (element.Attribute("leds").Value.Split(',').Where((n) => n != "").Select((n) => Convert.ToInt32(n))).ToArray();
                    products[prodCount].groups[groupsCount].symptomps_pos =(element.Attribute("symptoms").Value.Split(',').Where((n) => n != "").Select((n) => Convert.ToInt32(n))).ToArray();
                    XElement[] description_elements = (element.Descendants("GROUPSTEP")).ToArray();

                    if (description_elements.Length != 0)
                    {
                        products[prodCount].groups[groupsCount].descriptionPresent = true;
                        products[prodCount].groups[groupsCount].description_steps = new SubStep[description_elements.Length];

                        int descriptionRepeatCount = 0;
                        foreach (XElement descriptionElement in description_elements)
                        {
                            products[prodCount].groups[groupsCount].description_steps[descriptionRepeatCount] = new SubStep();
                            products[prodCount].groups[groupsCount].description_steps[descriptionRepeatCount].step_type = descriptionElement.Attribute("type").Value;
                            products[prodCount].groups[groupsCount].description_steps[descriptionRepeatCount].content = descriptionElement.Attribute("content").Value;
                            products[prodCount].groups[groupsCount].description_steps[descriptionRepeatCount].number = (descriptionRepeatCount + 1).ToString() + ".";

                            descriptionRepeatCount = descriptionRepeatCount + 1;

                        }
                    }


                    // Step numbering restarts at 1 for every group.
                    XElement[] step_nodes = (element.Descendants("STEP")).ToArray();
                    if (step_nodes.Length != 0)
                    {
                        products[prodCount].groups[groupsCount].steps = new Step[step_nodes.Length];

                        int stepCount = 0;
                        foreach (XElement stepElement in step_nodes)
                        {
                            products[prodCount].groups[groupsCount].steps[stepCount] = new Step();
                            // For a model containing "command" in any letter case, steps lose
                            // their number and span both columns from column 0, while their
                            // substeps get numbers and move to column 1; other products number the
                            // steps and leave substeps unnumbered at SubStep defaults.
                            if(products[prodCount].product_type.ToLower().Contains("command"))
                            {
                                products[prodCount].groups[groupsCount].steps[stepCount].number = "";
                                products[prodCount].groups[groupsCount].steps[stepCount].column = "0";
                                products[prodCount].groups[groupsCount].steps[stepCount].columnSpan = "2";
                            }
                            else
                            {
                                products[prodCount].groups[groupsCount].steps[stepCount].number = (stepCount + 1).ToString() + ".";
                            }
                            // A title "Check*img:pic.png" gives title "Check", img "pic.png" and
                            // hasChildren true; a part after '*' without ':' makes the [1] index
                            // throw.
                            products[prodCount].groups[groupsCount].steps[stepCount].title = stepElement.Attribute("title").Value.Split('*')[0];
                            if(stepElement.Attribute("title").Value.Split('*').Length>1)
                            {
                                products[prodCount].groups[groupsCount].steps[stepCount].img = stepElement.Attribute("title").Value.Split('*')[1].Split(':')[1];
                                products[prodCount].groups[groupsCount].steps[stepCount].hasChildren = true;
                            }
                            XElement[] substep_nodes = (stepElement.Descendants("SUBSTEP")).ToArray();
                            if (substep_nodes.Length != 0)
                            {
                                products[prodCount].groups[groupsCount].steps[stepCount].hasChildren = true;
                                products[prodCount].groups[groupsCount].steps[stepCount].sub_steps = new SubStep[substep_nodes.Length];

                                int substepsCount = 0;
                                foreach (XElement substepElement in substep_nodes)
                                {
                                    products[prodCount].groups[groupsCount].steps[stepCount].sub_steps[substepsCount] = new SubStep();
                                    products[prodCount].groups[groupsCount].steps[stepCount].sub_steps[substepsCount].step_type = substepElement.Attribute("type").Value;
                                    products[prodCount].groups[groupsCount].steps[stepCount].sub_steps[substepsCount].content = substepElement.Attribute("content").Value;

                                    if (products[prodCount].product_type.ToLower().Contains("command"))
                                    {
                                        products[prodCount].groups[groupsCount].steps[stepCount].sub_steps[substepsCount].number = (substepsCount + 1).ToString() + ".";
                                        products[prodCount].groups[groupsCount].steps[stepCount].sub_steps[substepsCount].column = "1";
                                        products[prodCount].groups[groupsCount].steps[stepCount].sub_steps[substepsCount].columnSpan = "1";
                                    }
                                    // "imagefile" and "imagefilefull" only set isImage and leave
                                    // imageFile empty; "text_image" also reads an image attribute,
                                    // which must then exist.
                                    if (products[prodCount].groups[groupsCount].steps[stepCount].sub_steps[substepsCount].step_type == "imagefile" || products[prodCount].groups[groupsCount].steps[stepCount].sub_steps[substepsCount].step_type == "imagefilefull")
                                    {
                                        products[prodCount].groups[groupsCount].steps[stepCount].sub_steps[substepsCount].isImage = true;
                                    }
                                    else if (products[prodCount].groups[groupsCount].steps[stepCount].sub_steps[substepsCount].step_type == "text_image")
                                    {

                                        products[prodCount].groups[groupsCount].steps[stepCount].sub_steps[substepsCount].isImage = true;
                                        products[prodCount].groups[groupsCount].steps[stepCount].sub_steps[substepsCount].imageFile = substepElement.Attribute("image").Value;
                                    }

                                    substepsCount = substepsCount + 1;
                                }
                            }

                            // Flags are set after the array is filled so First and Last are the
                            // final items; a single substep gets both flags 0.
                            if (products[prodCount].groups[groupsCount].steps[stepCount].sub_steps != null && products[prodCount].groups[groupsCount].steps[stepCount].sub_steps.Length != 0)
                            {
                                products[prodCount].groups[groupsCount].steps[stepCount].sub_steps.First().notFirst = 0;
                                products[prodCount].groups[groupsCount].steps[stepCount].sub_steps.Last().notLast = 0;
                            }
                            stepCount = stepCount + 1;
                        }
                    }

                    // The same first and last marking for steps; groups without STEP elements keep
                    // steps null and are skipped.
                    if (products[prodCount].groups[groupsCount].steps != null && products[prodCount].groups[groupsCount].steps.Length != 0)
                    {
                        products[prodCount].groups[groupsCount].steps.First().notFirst = 0;
                        products[prodCount].groups[groupsCount].steps.Last().notLast = 0;
                    }

                    if (products[prodCount].groups[groupsCount].description_steps != null && products[prodCount].groups[groupsCount].description_steps.Length != 0)
                    {
                        products[prodCount].groups[groupsCount].description_steps.First().notFirst = 0;
                        products[prodCount].groups[groupsCount].description_steps.Last().notLast = 0;
                    }

                    groupsCount = groupsCount + 1;

                }
                // Groups are marked after the loop over them ends, because the last group is known
                // only then.
                if (products[prodCount].groups != null && products[prodCount].groups.Length != 0)
                {
                    products[prodCount].groups.First().notFirst = 0;
                    products[prodCount].groups.Last().notLast = 0;
                }
                prodCount = prodCount + 1;
            }
        }
    }
}
