/*
 * Holds one set of deletion limits, split into protocol and main groups plus configuration flags,
 * and checks them for data binding through IDataErrorInfo. Every check rejects only negative
 * numbers, so zero is accepted for each property. The indexer and IsValid both route through
 * GetValidationError, which picks one Validate method per name in ValidatedProperties. IsValid
 * runs all of them and writes the joined messages to Errors. TypeAndBench is not in the list and
 * is not checked.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace DbControl.Model
{
    public class DeleteSettingsObject : IDataErrorInfo
    {
        public DeleteSettingsObject() { }

        /// <summary>
        /// Leaves TypeAndBench at false; the overload below also sets it.
        /// </summary>
        public DeleteSettingsObject(int _id, int _unitsToDelete, int _caseProtocol, int _timeLimitProtocol, int _unitsToKeep, int _caseMain, int _timeLimitMain, byte _renewLimits)
        {
            this.Id = _id;
            this.UnitsToDelete = _unitsToDelete;
            this.CaseProtocol = _caseProtocol;
            this.TimeLimitProtocol = _timeLimitProtocol;
            this.UnitsToKeep = _unitsToKeep;
            this.CaseMain = _caseMain;
            this.TimeLimitMain = _timeLimitMain;
            this.RenewLimits = _renewLimits;
        }
            
        public DeleteSettingsObject(int _id, int _unitsToDelete, int _caseProtocol, int _timeLimitProtocol, int _unitsToKeep, int _caseMain, int _timeLimitMain, byte _renewLimits, bool _typeAndBench)
        {
            this.Id = _id;
            this.UnitsToDelete = _unitsToDelete;
            this.CaseProtocol = _caseProtocol;
            this.TimeLimitProtocol = _timeLimitProtocol;
            this.UnitsToKeep = _unitsToKeep;
            this.CaseMain = _caseMain;
            this.TimeLimitMain = _timeLimitMain;
            this.RenewLimits = _renewLimits;
            this.TypeAndBench = _typeAndBench;
        }

        //Settings
        public int Id { get; set; }
        public int UnitsToDelete { get; set; }

        //Protocol
        public int CaseProtocol { get; set; }
        public int TimeLimitProtocol { get; set; }
        public int UnitsToKeep { get; set; }

        //Main
        public int CaseMain { get; set; }
        public int TimeLimitMain { get; set; }

        //Configuration
        public byte RenewLimits { get; set; }
        public bool TypeAndBench { get; set; }

        #region IDataErrorInfo

        /// <summary>
        /// These are the eight names IsValid checks, in this order. Each matches a property name,
        /// so a binding's indexer lookup on these properties gets its message.
        /// </summary>
        static readonly string[] ValidatedProperties = 
        { 
            "Id",
            "UnitsToDelete",
            "CaseProtocol",
            "TimeLimitProtocol",
            "UnitsToKeep",
            "CaseMain",
            "TimeLimitMain",
            "RenewLimits"
        };

        #region IDataErrorInfo Members

        string IDataErrorInfo.Error
        {
            get { return null; }
        }

        string IDataErrorInfo.this[string propertyName]
        {
            get
            {
                return this.GetValidationError(propertyName);
            }
        }

        #endregion // IDataErrorInfo Members

        /// <summary>
        /// Returns true if this object has no validation errors.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Errors is reset first, so reading IsValid replaces any earlier text. Example:
                // UnitsToKeep = -1 and CaseMain = -3 give "UnitsToKeep" plus the message, then " /
                // ", then "CaseMain" plus the message, and IsValid returns false.
                Errors = null;
                string error = null;
                int count = 0;

                foreach (string property in ValidatedProperties)
                {
                    error = GetValidationError(property);
                    if (error != null)
                    {
                        if (count == 0)
                            Errors += error;
                        else
                            Errors += " / " + error;

                        count += 1;
                    }
                }
                
                if (Errors != null)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Set only by IsValid; null after a read that found no errors.
        /// </summary>
        public string Errors;

        string GetValidationError(string propertyName)
        {
            // Names outside the list give null before the switch, so Debug.Fail runs only if the
            // list and the cases drift apart.
            if (Array.IndexOf(ValidatedProperties, propertyName) < 0) return null;

            string error = null;
            switch (propertyName)
            {
                case "Id": 
                    error = this.ValidateId();
                    break;
                case "UnitsToDelete":
                    error = this.ValidateUnitsToDelete();
                    break;
                case "CaseProtocol":
                    error = this.ValidateCaseProtocol();
                    break;
                case "TimeLimitProtocol":
                    error = this.ValidateTimeLimitProtocol();
                    break;
                case "UnitsToKeep": 
                    error = this.ValidateUnitsToKeep();
                    break;
                case "CaseMain":
                    error = this.ValidateCaseMain();
                    break;
                case "TimeLimitMain":
                    error = this.ValidateTimeLimitMain();
                    break;
                case "RenewLimits":
                    error = this.ValidateRenewLimits();
                    break;
                default:
                    Debug.Fail("Unexpected property being validated on Delete Settings Object: " + propertyName);
                    break;
            }
            return error;
        }

        string ValidateId()
        {
            if (IsNegative(Id))
            {
                // Each message is the property name joined directly to the shared resource text,
                // with no space added. The same pattern is used for every property; Id = 0 passes.
                return "Id" + LangResource.LangResource.MsgDelSetVal;
            }
            return null;
        }

        string ValidateUnitsToDelete()
        {
            if (IsNegative(UnitsToDelete))
            {
                return "UnitsToDelete" + LangResource.LangResource.MsgDelSetVal;
            }
            return null;
        }

        string ValidateCaseProtocol()
        {
            if (IsNegative(CaseProtocol))
            {
                return "CaseProtocol" + LangResource.LangResource.MsgDelSetVal;
            }
            return null;
        }

        string ValidateTimeLimitProtocol()
        {
            if (IsNegative(TimeLimitProtocol))
            {
                return "TimeLimitProtocol" + LangResource.LangResource.MsgDelSetVal;
            }
            return null;
        }

        string ValidateUnitsToKeep()
        {
            if (IsNegative(UnitsToKeep))
            {
                return "UnitsToKeep" + LangResource.LangResource.MsgDelSetVal;
            }
            return null;
        }

        string ValidateCaseMain()
        {
            if (IsNegative(CaseMain))
            {
                return "CaseMain" + LangResource.LangResource.MsgDelSetVal;
            }
            return null;
        }

        string ValidateTimeLimitMain()
        {
            if (IsNegative(TimeLimitMain))
            {
                return "TimeLimitMain" + LangResource.LangResource.MsgDelSetVal;
            }
            return null;
        }

        string ValidateRenewLimits()
        {
            if (IsNegative(RenewLimits))
            {
                return "RenewLimits" + LangResource.LangResource.MsgDelSetVal;
            }
            return null;
        }

        /// <summary>
        /// The parameter is a double so that int and byte values widen to it implicitly; -1 fails
        /// and 0 passes.
        /// </summary>
        static bool IsNegative(double value)
        {
            return value < 0;
        }

        #endregion // IDataErrorInfo

    }
}
