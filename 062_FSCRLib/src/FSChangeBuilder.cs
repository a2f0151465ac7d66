/*
 * Turns file system objects read from a stream into lists of FsEvent changes and turns those
 * events into database change elements. ConvertToAdd, ConvertToRemove and ConvertToModify drop
 * objects marked Ignored. With forRW set, they emit one event per property and pass each through
 * PropertySplitter.SplitSecurity with the objects' filtering marks; otherwise add and remove yield
 * one event without details. ConvertToModify treats a type change as a removal followed by an
 * addition.
 */
using System;
using System.Collections.Generic;
using System.IO;

using FSCRLib.DatabaseManagement;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.LogComponent;
using FSCRLib.Streams;
using FSCRLib.Streams.Util.Filters;
using FSCRLib.EventAnalysis;
using FSCRLib.EventAnalysis.Filters;



namespace FSCRLib
{
    public class FSChangeBuilder
    {
        
        string tempPath;



        public FSChangeBuilder(String tempPath)
        {
            this.tempPath = tempPath;
            
        }


        /// <summary>
        /// Only change events can become database elements; an access event raises
        /// ArgumentException naming its change type.
        /// </summary>
        private static FSCRLib.DatabaseManagement.FSChangeElem ConvertToElem(FsEvent fsEvent)
        {
            if (fsEvent == null)
                throw new ArgumentNullException("fsEvent");
            if (fsEvent.IsAccess)
                throw new ArgumentException(fsEvent.ChangeType.ToString());

            FSChangeElem fsChangeElem = new FSChangeElem();
            fsChangeElem.ctChangeType = fsEvent.ChangeType; 
            fsChangeElem.ctEventType = fsEvent.IsSuccess ? EventType.Success : EventType.Failed; 
            fsChangeElem.strObjectPath = fsEvent.ObjectPath; 
            fsChangeElem.strObjectPath_Local = fsEvent.ObjectPathLocal;
            fsChangeElem.strObjectType = fsEvent.ObjectType;



            // Each FsDetail is copied field by field into a new FSChangeDetails on the element.
            foreach (FsDetail d in fsEvent.Details)
            {
                FSChangeDetails det = new FSChangeDetails();
                det.strPropName = d.PropName;
                det.strNewVal = d.NewVal;
                det.strOldVal = d.OldVal;
                det.bMulti = d.IsMulti;
                fsChangeElem.arrDetails.Add(det);
            }
            return fsChangeElem;
        }

        /// <summary>
        /// This is a lazy iterator, so a null or access event throws only when the sequence is
        /// enumerated, not when this method is called.
        /// </summary>
        private static IEnumerable<FSCRLib.DatabaseManagement.FSChangeElem> ConvertToElem(IEnumerable<FSCRLib.DatabaseManagement.NG.FsEvent> fsEvents)
        {
            foreach (FsEvent fsEvent in fsEvents)
            {
                yield return ConvertToElem(fsEvent);
            }

            yield break;
        }

        /// <summary>
        /// Each object occupies one line; null is returned at the end of the stream, and OCVersion
        /// is passed through to the FSObject constructor.
        /// </summary>
        internal static FSObject ReadToFSObject(StreamReader stream,int OCVersion)
        {
            

            FSObject fsObject = null;
            String obj = stream.ReadLine();
            if (obj != null)
            {
                fsObject = new FSObject(obj,OCVersion);
            }


            return fsObject;
        }

        internal static ICollection<FsEvent> ConvertToAdd(FSObject fsObject, Boolean forRW)
        {
            // An object with the Ignored bit set produces no events at all.
            if ((fsObject.FilteringMark & Filtering.Ignored) > 0)
            {
                return new List<FsEvent>(AlteringHelper.GetEmptyResult<FsEvent>());
            }

            FsEvent fsEvent = new FsEvent();
            
            
            fsEvent.ChangeType = ChangeType.Add;
            fsEvent.ObjectPath = fsObject.ObjectPath;
            fsEvent.ObjectType = fsObject.ObjectType;
            
            // For RW output, each property becomes its own event carrying the property's value and
            // is then split according to the object's filtering mark.
            if (forRW)
            {
                return FSChangeBuilder.MarkAltered(FSChangeBuilder.ConvertToEvents(fsEvent, fsObject, true), fsObject.FilteringMark);
            }
            else
            {
                return new List<FsEvent>(AlteringHelper.GetTrivialResult<FsEvent>(fsEvent));
            }
        }

        internal static ICollection<FsEvent> ConvertToRemove(FSObject fsObject, Boolean forRW)
        {
            if ((fsObject.FilteringMark & Filtering.Ignored) > 0)
            {
                return new List<FsEvent>(AlteringHelper.GetEmptyResult<FsEvent>());
            }
            
            FsEvent fsEvent = new FsEvent();
            
            fsEvent.ChangeType = ChangeType.Remove;
            fsEvent.ObjectPath = fsObject.ObjectPath;
            fsEvent.ObjectType = fsObject.ObjectType;
            
            if (forRW)
            {
                return FSChangeBuilder.MarkAltered(FSChangeBuilder.ConvertToEvents(fsEvent, fsObject, false), fsObject.FilteringMark);
            }
            else
            {                
                return new List<FsEvent>(AlteringHelper.GetTrivialResult<FsEvent>(fsEvent));
            }
        }

        internal static ICollection<FsEvent> ConvertToModify(FSObject oldFSObject, FSObject newFSObject, Boolean forRW)
        {
            //filtering only
            List<FsEvent> fsEvents = new List<FsEvent>();
            // If either side is Ignored, the whole modification produces no events.
            if (((oldFSObject.FilteringMark | newFSObject.FilteringMark) & Filtering.Ignored) > 0)
                return fsEvents; //empty
            
            // For example, an object whose type changed produces the old object's remove events
            // followed by the new object's add events, each honoring forRW and its own filtering
            // mark.
            if(oldFSObject.ObjectType != newFSObject.ObjectType)
            {
                
                    ICollection<FsEvent> delEvents = ConvertToRemove(oldFSObject, forRW);

                    fsEvents.AddRange(delEvents);

                    ICollection<FsEvent> addEvents = ConvertToAdd(newFSObject, forRW);
                    fsEvents.AddRange(addEvents);
                
                return fsEvents;
            }

            // For objects of the same type, the events come from CompareTo, and the filtering
            // marks of both objects are combined for splitting.
            ICollection<FSCRLib.DatabaseManagement.NG.FsEvent> cmpEvents = oldFSObject.CompareTo(newFSObject);

            fsEvents.AddRange(FSChangeBuilder.MarkAltered(cmpEvents, oldFSObject.FilteringMark | newFSObject.FilteringMark));
            

            return fsEvents;
        }

        /// <summary>
        /// Each property gets a clone of the template event with one detail: the value goes into
        /// NewVal for an add and OldVal for a remove. Properties A and B with forAdd give two Add
        /// events, and an object without properties gives an empty list.
        /// </summary>
        private static ICollection<FsEvent> ConvertToEvents(FsEvent @event, FSObject fsObject, Boolean forAdd)
        {
            List<FsEvent> events = new List<FsEvent>();
            
            foreach (String propName in fsObject.Properties)
            {

                FsEvent newEvent = (FsEvent)@event.Clone();                
                    
                    String val = fsObject.GetPropValue(propName);
                   
                        
                        FsDetail d = new FsDetail();
                        d.PropName = propName;
                        if (forAdd)
                            d.NewVal = val;
                        else
                            d.OldVal = val;
                        newEvent.Details.Add(d);
                    
                events.Add(newEvent);
            }
            return events;
        }

        /// <summary>
        /// Every event is split with the same filtering, and the results are flattened into one
        /// list in input order.
        /// </summary>
        private static ICollection<FsEvent> MarkAltered(IEnumerable<FsEvent> events, Filtering filtering)
        {
            List<FsEvent> src = new List<FsEvent>();
            foreach (FsEvent @event in events)
            {

                src.AddRange(PropertySplitter.SplitSecurity(@event, filtering));
            }
            
            return src;
        }
    }
}
