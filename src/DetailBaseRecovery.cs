/*
 * Gives per-item formatters a shared base. Subclasses turn one data model into a file name and the
 * text lines of its content, and inherit small helpers that escape commas and fill empty values.
 */
using SqliteDAO.Model;
using System;
using System.Collections.Generic;
namespace RecoveryBLL.RecoveryData
{
    public abstract class DetailBaseRecovery
    {
        //Data Number
        public int DataCount { get; set; }

        //set culture
        public string Culture { get; set; }

        protected DetailBaseRecovery()
        { 
        
        }

        public abstract string GetFileName(DataBaseModel model);

        /// <summary>
        /// convert comma to other char ex &iac;
        /// </summary>
        public string CovertSpecialChar(string str)
        {
            return !string.IsNullOrEmpty(str) ? str.Replace(",", "&iac;") : "";
        }

         public string CovertSpecialTimeChar(string str)
        {
            return !string.IsNullOrEmpty(str) ? str.Replace(",", ".") : "";
        }

        public abstract List<string> CreateDataContent(DataBaseModel model);

        /// <summary>
        /// Empty or null content becomes the literal text Null, so no field is left blank.
        /// </summary>
        public string ConvertContent(string content)
        {
            return string.IsNullOrEmpty(content) ? "Null" : content;
        }
    }
}
