/*
 * Turns a double into a short display string plus an optional scale word. setDouble writes
 * non-finite values as they are and values below the cutoff as whole numbers with group
 * separators. At or above the cutoff it formats the value in scientific notation with 12 decimals
 * and keeps the "E+nnn" suffix in exponent. It then moves the decimal point by the exponent mod 3
 * so that one to three digits lead, as in 12.345 million. digits and numberName read the state
 * that setDouble leaves, so setDouble must run first; needsName tells the caller whether the word
 * applies.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public sealed class FastLossyDoubleToString
{
    /// <summary>
    /// Reused on every call and cleared at the start of setDouble.
    /// </summary>
    StringBuilder buffer = new StringBuilder (15);

    /// <summary>
    /// Holds the last "E+nnn" suffix seen by setDouble; calls that end on the non-finite or
    /// below-cutoff path leave the previous value here.
    /// </summary>
    string exponent;

    /// <summary>
    /// True only when the last setDouble took the scientific path.
    /// </summary>
    public bool needsName;

    double cutoffForName;
    int precision;


    /// <summary>
    /// Keys "E+000" to "E+308" cover the exponent range of a finite double. Each value is the
    /// exponent mod 3, which is the number of extra digits placed before the point.
    /// </summary>
    static Dictionary<string, int> shiftMap = new Dictionary<string, int>()
    {
        {"E+000",0},{"E+001",1},{"E+002",2},{"E+003",0},{"E+004",1},{"E+005",2},{"E+006",0},{"E+007",1},{"E+008",2},
        {"E+009",0},{"E+010",1},{"E+011",2},{"E+012",0},{"E+013",1},{"E+014",2},{"E+015",0},{"E+016",1},{"E+017",2},
        {"E+018",0},{"E+019",1},{"E+020",2},{"E+021",0},{"E+022",1},{"E+023",2},{"E+024",0},{"E+025",1},{"E+026",2},
        {"E+027",0},{"E+028",1},{"E+029",2},{"E+030",0},{"E+031",1},{"E+032",2},{"E+033",0},{"E+034",1},{"E+035",2},
        {"E+036",0},{"E+037",1},{"E+038",2},{"E+039",0},{"E+040",1},{"E+041",2},{"E+042",0},{"E+043",1},{"E+044",2},
        {"E+045",0},{"E+046",1},{"E+047",2},{"E+048",0},{"E+049",1},{"E+050",2},{"E+051",0},{"E+052",1},{"E+053",2},
        {"E+054",0},{"E+055",1},{"E+056",2},{"E+057",0},{"E+058",1},{"E+059",2},{"E+060",0},{"E+061",1},{"E+062",2},
        {"E+063",0},{"E+064",1},{"E+065",2},{"E+066",0},{"E+067",1},{"E+068",2},{"E+069",0},{"E+070",1},{"E+071",2},
        {"E+072",0},{"E+073",1},{"E+074",2},{"E+075",0},{"E+076",1},{"E+077",2},{"E+078",0},{"E+079",1},{"E+080",2},
        {"E+081",0},{"E+082",1},{"E+083",2},{"E+084",0},{"E+085",1},{"E+086",2},{"E+087",0},{"E+088",1},{"E+089",2},
        {"E+090",0},{"E+091",1},{"E+092",2},{"E+093",0},{"E+094",1},{"E+095",2},{"E+096",0},{"E+097",1},{"E+098",2},
        {"E+099",0},{"E+100",1},{"E+101",2},{"E+102",0},{"E+103",1},{"E+104",2},{"E+105",0},{"E+106",1},{"E+107",2},
        {"E+108",0},{"E+109",1},{"E+110",2},{"E+111",0},{"E+112",1},{"E+113",2},{"E+114",0},{"E+115",1},{"E+116",2},
        {"E+117",0},{"E+118",1},{"E+119",2},{"E+120",0},{"E+121",1},{"E+122",2},{"E+123",0},{"E+124",1},{"E+125",2},
        {"E+126",0},{"E+127",1},{"E+128",2},{"E+129",0},{"E+130",1},{"E+131",2},{"E+132",0},{"E+133",1},{"E+134",2},
        {"E+135",0},{"E+136",1},{"E+137",2},{"E+138",0},{"E+139",1},{"E+140",2},{"E+141",0},{"E+142",1},{"E+143",2},
        {"E+144",0},{"E+145",1},{"E+146",2},{"E+147",0},{"E+148",1},{"E+149",2},{"E+150",0},{"E+151",1},{"E+152",2},
        {"E+153",0},{"E+154",1},{"E+155",2},{"E+156",0},{"E+157",1},{"E+158",2},{"E+159",0},{"E+160",1},{"E+161",2},
        {"E+162",0},{"E+163",1},{"E+164",2},{"E+165",0},{"E+166",1},{"E+167",2},{"E+168",0},{"E+169",1},{"E+170",2},
        {"E+171",0},{"E+172",1},{"E+173",2},{"E+174",0},{"E+175",1},{"E+176",2},{"E+177",0},{"E+178",1},{"E+179",2},
        {"E+180",0},{"E+181",1},{"E+182",2},{"E+183",0},{"E+184",1},{"E+185",2},{"E+186",0},{"E+187",1},{"E+188",2},
        {"E+189",0},{"E+190",1},{"E+191",2},{"E+192",0},{"E+193",1},{"E+194",2},{"E+195",0},{"E+196",1},{"E+197",2},
        {"E+198",0},{"E+199",1},{"E+200",2},{"E+201",0},{"E+202",1},{"E+203",2},{"E+204",0},{"E+205",1},{"E+206",2},
        {"E+207",0},{"E+208",1},{"E+209",2},{"E+210",0},{"E+211",1},{"E+212",2},{"E+213",0},{"E+214",1},{"E+215",2},
        {"E+216",0},{"E+217",1},{"E+218",2},{"E+219",0},{"E+220",1},{"E+221",2},{"E+222",0},{"E+223",1},{"E+224",2},
        {"E+225",0},{"E+226",1},{"E+227",2},{"E+228",0},{"E+229",1},{"E+230",2},{"E+231",0},{"E+232",1},{"E+233",2},
        {"E+234",0},{"E+235",1},{"E+236",2},{"E+237",0},{"E+238",1},{"E+239",2},{"E+240",0},{"E+241",1},{"E+242",2},
        {"E+243",0},{"E+244",1},{"E+245",2},{"E+246",0},{"E+247",1},{"E+248",2},{"E+249",0},{"E+250",1},{"E+251",2},
        {"E+252",0},{"E+253",1},{"E+254",2},{"E+255",0},{"E+256",1},{"E+257",2},{"E+258",0},{"E+259",1},{"E+260",2},
        {"E+261",0},{"E+262",1},{"E+263",2},{"E+264",0},{"E+265",1},{"E+266",2},{"E+267",0},{"E+268",1},{"E+269",2},
        {"E+270",0},{"E+271",1},{"E+272",2},{"E+273",0},{"E+274",1},{"E+275",2},{"E+276",0},{"E+277",1},{"E+278",2},
        {"E+279",0},{"E+280",1},{"E+281",2},{"E+282",0},{"E+283",1},{"E+284",2},{"E+285",0},{"E+286",1},{"E+287",2},
        {"E+288",0},{"E+289",1},{"E+290",2},{"E+291",0},{"E+292",1},{"E+293",2},{"E+294",0},{"E+295",1},{"E+296",2},
        {"E+297",0},{"E+298",1},{"E+299",2},{"E+300",0},{"E+301",1},{"E+302",2},{"E+303",0},{"E+304",1},{"E+305",2},
        {"E+306",0},{"E+307",1},{"E+308",2}
    };

    /// <summary>
    /// Each run of three exponents shares one scale word, so "E+006" to "E+008" give "million".
    /// From "E+102" on, the value is the key itself, so numberName then shows the raw exponent.
    /// </summary>
    static Dictionary<string, string> nameMap = new Dictionary<string,string> ()
    {
        {"E+000","hundred"},{"E+001","hundred"},{"E+002","hundred"},{"E+003","thousand"},{"E+004","thousand"},{"E+005","thousand"},{"E+006","million"},{"E+007","million"},{"E+008","million"},
        {"E+009","billion"},{"E+010","billion"},{"E+011","billion"},{"E+012","trillion"},{"E+013","trillion"},{"E+014","trillion"},{"E+015","quadrillion"},{"E+016","quadrillion"},{"E+017","quadrillion"},
        {"E+018","quintillion"},{"E+019","quintillion"},{"E+020","quintillion"},{"E+021","sextillion"},{"E+022","sextillion"},{"E+023","sextillion"},{"E+024","septillion"},{"E+025","septillion"},{"E+026","septillion"},
        {"E+027","octillion"},{"E+028","octillion"},{"E+029","octillion"},{"E+030","nonillion"},{"E+031","nonillion"},{"E+032","nonillion"},{"E+033","decillion"},{"E+034","decillion"},{"E+035","decillion"},
        {"E+036","undecillion"},{"E+037","undecillion"},{"E+038","undecillion"},{"E+039","duodecillion"},{"E+040","duodecillion"},{"E+041","duodecillion"},{"E+042","tredecillion"},{"E+043","tredecillion"},{"E+044","tredecillion"},
        {"E+045","quattuordecillion"},{"E+046","quattuordecillion"},{"E+047","quattuordecillion"},{"E+048","quindecillion"},{"E+049","quindecillion"},{"E+050","quindecillion"},{"E+051","sexdecillion"},{"E+052","sexdecillion"},{"E+053","sexdecillion"},
        {"E+054","septendecillion"},{"E+055","septendecillion"},{"E+056","septendecillion"},{"E+057","octodecillion"},{"E+058","octodecillion"},{"E+059","octodecillion"},{"E+060","novemdecillion"},{"E+061","novemdecillion"},{"E+062","novemdecillion"},
        {"E+063","vigintillion"},{"E+064","vigintillion"},{"E+065","vigintillion"},{"E+066","unvigintillion"},{"E+067","unvigintillion"},{"E+068","unvigintillion"},{"E+069","duovigintillion"},{"E+070","duovigintillion"},{"E+071","duovigintillion"},
        {"E+072","trevigintillion"},{"E+073","trevigintillion"},{"E+074","trevigintillion"},{"E+075","quattuorvigintillion"},{"E+076","quattuorvigintillion"},{"E+077","quattuorvigintillion"},{"E+078","quinvigintillion"},{"E+079","quinvigintillion"},{"E+080","quinvigintillion"},
        {"E+081","sexvigintillion"},{"E+082","sexvigintillion"},{"E+083","sexvigintillion"},{"E+084","septenvigintillion"},{"E+085","septenvigintillion"},{"E+086","septenvigintillion"},{"E+087","octovigintillion"},{"E+088","octovigintillion"},{"E+089","octovigintillion"},
        {"E+090","novemvigintillion"},{"E+091","novemvigintillion"},{"E+092","novemvigintillion"},{"E+093","trigintillion"},{"E+094","trigintillion"},{"E+095","trigintillion"},{"E+096","untrigintillion"},{"E+097","untrigintillion"},{"E+098","untrigintillion"},
        {"E+099","duotrigintillion"},{"E+100","duotrigintillion"},{"E+101","duotrigintillion"},{"E+102","E+102"},{"E+103","E+103"},{"E+104","E+104"},{"E+105","E+105"},{"E+106","E+106"},{"E+107","E+107"},
        {"E+108","E+108"},{"E+109","E+109"},{"E+110","E+110"},{"E+111","E+111"},{"E+112","E+112"},{"E+113","E+113"},{"E+114","E+114"},{"E+115","E+115"},{"E+116","E+116"},
        {"E+117","E+117"},{"E+118","E+118"},{"E+119","E+119"},{"E+120","E+120"},{"E+121","E+121"},{"E+122","E+122"},{"E+123","E+123"},{"E+124","E+124"},{"E+125","E+125"},
        {"E+126","E+126"},{"E+127","E+127"},{"E+128","E+128"},{"E+129","E+129"},{"E+130","E+130"},{"E+131","E+131"},{"E+132","E+132"},{"E+133","E+133"},{"E+134","E+134"},
        {"E+135","E+135"},{"E+136","E+136"},{"E+137","E+137"},{"E+138","E+138"},{"E+139","E+139"},{"E+140","E+140"},{"E+141","E+141"},{"E+142","E+142"},{"E+143","E+143"},
        {"E+144","E+144"},{"E+145","E+145"},{"E+146","E+146"},{"E+147","E+147"},{"E+148","E+148"},{"E+149","E+149"},{"E+150","E+150"},{"E+151","E+151"},{"E+152","E+152"},
        {"E+153","E+153"},{"E+154","E+154"},{"E+155","E+155"},{"E+156","E+156"},{"E+157","E+157"},{"E+158","E+158"},{"E+159","E+159"},{"E+160","E+160"},{"E+161","E+161"},
        {"E+162","E+162"},{"E+163","E+163"},{"E+164","E+164"},{"E+165","E+165"},{"E+166","E+166"},{"E+167","E+167"},{"E+168","E+168"},{"E+169","E+169"},{"E+170","E+170"},
        {"E+171","E+171"},{"E+172","E+172"},{"E+173","E+173"},{"E+174","E+174"},{"E+175","E+175"},{"E+176","E+176"},{"E+177","E+177"},{"E+178","E+178"},{"E+179","E+179"},
        {"E+180","E+180"},{"E+181","E+181"},{"E+182","E+182"},{"E+183","E+183"},{"E+184","E+184"},{"E+185","E+185"},{"E+186","E+186"},{"E+187","E+187"},{"E+188","E+188"},
        {"E+189","E+189"},{"E+190","E+190"},{"E+191","E+191"},{"E+192","E+192"},{"E+193","E+193"},{"E+194","E+194"},{"E+195","E+195"},{"E+196","E+196"},{"E+197","E+197"},
        {"E+198","E+198"},{"E+199","E+199"},{"E+200","E+200"},{"E+201","E+201"},{"E+202","E+202"},{"E+203","E+203"},{"E+204","E+204"},{"E+205","E+205"},{"E+206","E+206"},
        {"E+207","E+207"},{"E+208","E+208"},{"E+209","E+209"},{"E+210","E+210"},{"E+211","E+211"},{"E+212","E+212"},{"E+213","E+213"},{"E+214","E+214"},{"E+215","E+215"},
        {"E+216","E+216"},{"E+217","E+217"},{"E+218","E+218"},{"E+219","E+219"},{"E+220","E+220"},{"E+221","E+221"},{"E+222","E+222"},{"E+223","E+223"},{"E+224","E+224"},
        {"E+225","E+225"},{"E+226","E+226"},{"E+227","E+227"},{"E+228","E+228"},{"E+229","E+229"},{"E+230","E+230"},{"E+231","E+231"},{"E+232","E+232"},{"E+233","E+233"},
        {"E+234","E+234"},{"E+235","E+235"},{"E+236","E+236"},{"E+237","E+237"},{"E+238","E+238"},{"E+239","E+239"},{"E+240","E+240"},{"E+241","E+241"},{"E+242","E+242"},
        {"E+243","E+243"},{"E+244","E+244"},{"E+245","E+245"},{"E+246","E+246"},{"E+247","E+247"},{"E+248","E+248"},{"E+249","E+249"},{"E+250","E+250"},{"E+251","E+251"},
        {"E+252","E+252"},{"E+253","E+253"},{"E+254","E+254"},{"E+255","E+255"},{"E+256","E+256"},{"E+257","E+257"},{"E+258","E+258"},{"E+259","E+259"},{"E+260","E+260"},
        {"E+261","E+261"},{"E+262","E+262"},{"E+263","E+263"},{"E+264","E+264"},{"E+265","E+265"},{"E+266","E+266"},{"E+267","E+267"},{"E+268","E+268"},{"E+269","E+269"},
        {"E+270","E+270"},{"E+271","E+271"},{"E+272","E+272"},{"E+273","E+273"},{"E+274","E+274"},{"E+275","E+275"},{"E+276","E+276"},{"E+277","E+277"},{"E+278","E+278"},
        {"E+279","E+279"},{"E+280","E+280"},{"E+281","E+281"},{"E+282","E+282"},{"E+283","E+283"},{"E+284","E+284"},{"E+285","E+285"},{"E+286","E+286"},{"E+287","E+287"},
        {"E+288","E+288"},{"E+289","E+289"},{"E+290","E+290"},{"E+291","E+291"},{"E+292","E+292"},{"E+293","E+293"},{"E+294","E+294"},{"E+295","E+295"},{"E+296","E+296"},
        {"E+297","E+297"},{"E+298","E+298"},{"E+299","E+299"},{"E+300","E+300"},{"E+301","E+301"},{"E+302","E+302"},{"E+303","E+303"},{"E+304","E+304"},{"E+305","E+305"},
        {"E+306","E+306"},{"E+307","E+307"},{"E+308","E+308"}
    };

    /// <summary>
    /// decimals counts the digits after the point. "E12" supplies 12 mantissa decimals and a shift
    /// uses at most 2 of them, so values up to 10 stay inside the mantissa digits. Values from
    /// nameCutoff upward get the scientific form.
    /// </summary>
    public FastLossyDoubleToString(double nameCutoff, int decimals = 3)
    {
        cutoffForName = nameCutoff;
        precision = decimals;
    }

    public void setDouble(double theNumber)
    {
        buffer.Remove (0, buffer.Length);

        // Non-finite values have no exponent to look up, so they are written with the default
        // ToString and carry no name.
        if (double.IsPositiveInfinity (theNumber) || double.IsNaN (theNumber) || double.IsNegativeInfinity (theNumber))
        {
            buffer.Append (theNumber.ToString ());
            needsName = false;
            return;
        }

        // Every value under the cutoff takes this plain path, which includes any negative value
        // when the cutoff is positive.
        if (theNumber < cutoffForName)
        {
            // "N0" formats with no decimals and inserts the culture's group separators; in a
            // culture that groups with commas, 12345.6 gives "12,346".
            buffer.Append (theNumber.ToString ("N0"));
            needsName = false;
            return;
        }

        needsName = true;
        // "E12" yields one digit, the point, 12 digits and a signed exponent of at least three
        // digits. For example, 12345678 gives "1.234567800000E+007", so the last five characters
        // form the exponent key.
        string numString = theNumber.ToString("E12");
        exponent = numString.Substring (numString.Length - 5);
        // Compares the three exponent digits with "101". Both strings are zero-padded and the same
        // length, so ordinal order matches numeric order.
        if (string.CompareOrdinal (exponent, 2, "101", 0, 3) > 0)
        {
            // Beyond E+101 there is no scale word, so the mantissa stays unshifted and 1e150
            // prints as "1.000" without consulting shiftMap.
            shiftDoubleString (numString, 0, precision);
            return;
        }

        // For "E+007" the shift is 1, so the result becomes "12.345".
        int shiftPointBy = shiftMap [exponent];
        shiftDoubleString(numString, shiftPointBy, precision);
    }

    public string digits()
    {
        return buffer.ToString ();
    }

    public string numberName()
    {
        // Looks up the exponent from the last scientific setDouble: "E+006" returns "million" and
        // "E+150" returns "E+150".
        return nameMap [exponent];
    }


    // reformats the string returned by the ToString("E12") call into a human readable
    // representation of the number
    void shiftDoubleString(string doubleString, int shiftPointBy, int precision)
    {
        // With no shift, the result is the leading digit, the point and precision decimals;
        // precision 3 turns "1.234567000000E+006" into "1.234".
        if (shiftPointBy == 0)
        {
            buffer.Append (doubleString.Substring (0, precision + 2));
            return;
        }

        // Index 0 holds the leading digit and index 1 the mantissa's point. The loop therefore
        // starts at index 2 and writes the point itself.
        buffer.Append (doubleString [0]);

        // decimalDigitCount counts the digits moved in front of the new point; printedDigitCount
        // counts the digits written after it.
        int decimalDigitCount = 0;
        bool pastDecimal = false;
        int printedDigitCount = 0;

        for (int i = 2; i < doubleString.Length; i++)
        {
            // Once shiftPointBy digits sit left of the point, the point is written before the next
            // digit.
            if (!pastDecimal && decimalDigitCount == shiftPointBy)
            {
                pastDecimal = true;
                buffer.Append ('.');
            }

            buffer.Append (doubleString [i]);

            if (pastDecimal)
            {
                printedDigitCount++;
                // Stops after precision digits follow the point. Tracing "1.234567800000E+007"
                // with shift 1 and precision 3 gives "1", then "2", then ".3", "4", "5", for
                // "12.345".
                if (printedDigitCount >= precision)
                    return;
            }
            else
            {
                decimalDigitCount++;
            }
        }
    }


}
