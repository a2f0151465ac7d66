/*
 * Describes one named, typed report parameter holding a list of string values; each new instance
 * gets a fresh random Id and an empty list.
 */
using System;
using System.Collections.Generic;

namespace EllaVan.ChangeReporterConfigurator
{
    public class ReportParameter
    {
        public ReportParameter()
        {
            Id = Guid.NewGuid();
            Values = new List<string>(); 
        }
        public Guid Id { get; set; }

        public string Name { get; set; }

        public ParameterDataType DataType { get; set; }

        public List<string> Values { get; private set; }

    }
}
