/*
 * Abstract report builder: subclasses take header and row cells as strings and return the finished
 * report as one string.
 */
using System.Collections.Generic;

namespace Ellavan.IUT.Library
{
    public abstract class ReportBuilder
    {
        public abstract void BuildHeader(IEnumerable<string> columns);
        public abstract void BuildRow(IEnumerable<string> cells);
        public abstract string GetReport();
    }
}
