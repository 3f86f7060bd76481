/*
 * Wraps the MGCValidFields component to read, save and check the fixed value lists of validated
 * fields. The component is created and initialised the first time Fields is read, using the
 * metadata DSN, the system credentials and the database type, and is then reused for every later
 * call on this instance. GetFieldValues parses the stored type text into number and label pairs,
 * while the save and usage checks pass their strings straight to the component.
 */
using MGCResManager;
using MGCValidFields;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using TrackIt.Core.DAL.BOM;
using TrackIt.Core.DAL.DataAccess;

namespace TrackIt.Core.BLL.Lookups
{
    public class ValidatedFields : Component
    {
        public ValidatedFields(ApplicationContext applicationContext) : base(applicationContext)
        {
        }

        #region Variable
        private MGCValidFields.ValidatedFields _fields;
        #endregion //Variable

        #region Property
        private MGCValidFields.ValidatedFields Fields
        {
            get
            {
                if (_fields == null)
                {
                    _fields = new MGCValidFields.ValidatedFields();
                    _fields.Init(ApplicationContext.MetaData.DSN,
                        ApplicationContext.MerlinConnection.SysUsername,
                        ApplicationContext.MerlinConnection.SysPassword,
                        ApplicationContext.MetaData.DBType);
                }

                return _fields;
            }
        }
        #endregion //Property

        #region Method

        /// <summary>
        /// this gets the validated field popup values to display in TrackIt
        /// </summary>
        /// <param name="moduleSequence"></param>
        /// <param name="fieldSequence"></param>
        /// <returns></returns>
        public List<Tuple<int, string>> GetFieldValues(int moduleSequence, int fieldSequence, out string defaultvalue)
        {
            // The sequences are passed as strings; a result that is not a Hashtable is treated the
            // same as no data.
            var hashtable = Fields.GetFieldValues(moduleSequence.ToString(), fieldSequence.ToString()) as Hashtable;

            if (hashtable != null)
            {
                var smType = hashtable["SMTYPE"].ToString();
                defaultvalue = hashtable["SMDEFAULTS"].ToString();
                if (!string.IsNullOrEmpty(smType))
                {
                    // Only type text starting with 'E' holds a value list. The regex captures
                    // everything between "E{" and the last "}", and Split places that capture at
                    // index 1: "E{1=Open;2=Closed}" yields "1=Open;2=Closed", which becomes the
                    // pairs (1, "Open") and (2, "Closed").
                    if (smType.First().Equals('E'))
                    {
                        //get only values
                        var strings = new Regex(@"(?<=E{)(.*\n?)(?=})").Split(smType)[1];
                        var eachSet = strings.Split(new[] {';'});

                        // "E{}" leaves one blank entry, which becomes an empty list instead of a
                        // parse error.
                        if (eachSet.Length == 1 && string.IsNullOrEmpty(eachSet[0].Trim()))
                            return new List<Tuple<int, string>>();

                        return eachSet.Select(s => s.Split('='))
                            .Select(ss => Tuple.Create(int.Parse(ss[0]), ss[1])).ToList();
                    }
                }
            }

            // Reached when there is no data or the type is not an 'E' list; any default read above
            // is replaced by an empty string and null is returned.
            defaultvalue = string.Empty;
            return null;
        }

        public void SaveFieldValues(string moduleSequence, string fieldSequence, string valueList, string defaultvalue, string replaceValue)
        {
            // An empty value list saves nothing.
            if(string.IsNullOrEmpty(valueList)) return;
            // A non-empty replaceValue selects the component overload that also takes it.
            if (string.IsNullOrEmpty(replaceValue))
            {
                Fields.SaveField(moduleSequence, fieldSequence, valueList, defaultvalue);
            }
            else
            {
                Fields.SaveField(moduleSequence, fieldSequence, valueList, defaultvalue, replaceValue);
            }
        }

        public bool CheckLookupItemInUse(string moduleSequence, string fieldSequence, string lookup)
        {
            // Any positive usage count means the lookup value is in use.
            var value = Fields.CheckFieldUsage(moduleSequence, fieldSequence, lookup);

            if (value>0)
                return true;
            else
                return false;
        }
        
        #endregion Method

    }
}
