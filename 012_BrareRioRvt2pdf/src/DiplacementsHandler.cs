/*
 * Finds the displacement elements of one Revit view, picks the elements of an export set that
 * those displacements move, and turns their offsets into a JavaScript script that animates the
 * meshes in and out of an exploded layout. The constructor must fill the displacement list before
 * it picks elements, because the picking step returns nothing when that list is empty. The script
 * is assembled from fixed text pieces in one order, with a generated function in the middle. That
 * function, built from the per-element offsets and the current sense factor, sits inside the
 * still-open ExplodedViewObject body. The same pieces go either into a string or into a file.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;

using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using BrareRio.DBUtils;
using BrareRio.Rvt2pdf;

namespace BrareRio.Rvt2pdf
{
    class DiplacementsHandler
    {
        /// <summary>
        /// Source of the element ids and of the folder for the default output file.
        /// </summary>
        Document m_revitDocument;
        /// <summary>
        /// Export-set elements that are displaced in the work view, fixed at construction; each one
        /// gets a block in the generated script.
        /// </summary>
        List<Element> m_elementSet;
        View m_workView;
        /// <summary>
        /// Every displacement element in the work view that resolved to an object; searched
        /// linearly for each element's offset.
        /// </summary>
        List<DisplacementElement> m_displacementElements;
        /// <summary>
        /// Factor applied to every written offset. It is 1 by default, so setSense(-1) reverses all
        /// offsets, for example (2,0,-1.5) becomes (-2,0,1.5).
        /// </summary>
        double m_sense;
        public DiplacementsHandler(Document revitDoc, List<Element> exportSet, View tVIew)
        {
            m_revitDocument = revitDoc;
            m_workView = tVIew;
            // Must run before getElementsToDisplace, which reads HasDisplacements from this list.
            m_displacementElements = getDisplacementsInView();
            m_elementSet = getElementsToDisplace(exportSet);
            m_sense = 1;
        }

        public void setSense(double val)
        {
            m_sense = val;
        }

        //##################################################################
        //static functions
        //###################################

        public class IdEqualityComparer : IEqualityComparer<ElementId>
        {
            /// <summary>
            /// Matches ids by integer value, so two separate ElementId objects for the same element
            /// count as equal in Intersect and Contains.
            /// </summary>
            public bool Equals(ElementId a, ElementId b)
            {
                return (a.IntegerValue == b.IntegerValue);
            }
            /// <summary>
            /// Hashes the same integer that Equals compares, so equal ids land in the same bucket
            /// during Intersect.
            /// </summary>
            public int GetHashCode(ElementId a)
            {
                return a.IntegerValue.GetHashCode();
            }
        }

        public static bool hasDisplacement(Element elem, View workView)
        {
            return DisplacementElement.IsElementDisplacedInView(workView, elem.Id);
        }


        /// <summary>
        /// Returns the inverse of the element's displacement, a translation by the negated absolute
        /// offset, so applying it moves the element back. Identity is returned when no displacement
        /// element resolves.
        /// </summary>
        public static Transform getDisplacement(Element elem, View workView)
        {
            var dispId = DisplacementElement.GetDisplacementElementId(workView, elem.Id);
            var dispElem = DocumentHelper.getElement<DisplacementElement>(elem.Document, dispId);
            if (dispElem == null)
            {
                return Transform.Identity;
            }

            Transform trans = Transform.CreateTranslation(-dispElem.GetAbsoluteDisplacement());
            return trans;

        }

        //end static functions

        List<DisplacementElement> getDisplacementsInView()
        {
            // Ids that do not resolve to a DisplacementElement are skipped rather than stored as
            // null.
            ICollection<ElementId> displacementIds = DisplacementElement.GetDisplacementElementIds(m_workView);
            var res = new List<DisplacementElement>();
            foreach (var diplaceId in displacementIds)
            {
                var disElement = DocumentHelper.getElement<DisplacementElement>(m_revitDocument, diplaceId);
                if (disElement == null)
                    continue;

                res.Add(disElement);
            }
            return res;
        }

        //full element set || elements put together to a group (structuralmembers,connections,..)
        //the actual displace Set
        List<Element> getElementsToDisplace(List<Element> exportSet)
        {
            var elementsToDisplace = new List<Element>();

            // With no displacement in the view the result is empty, so HasDisplacedElements
            // reports false.
            if (!HasDisplacements)
                return elementsToDisplace;


            ICollection<ElementId> displacedElements = DisplacementElement.GetDisplacedElementIds(m_workView);

            var comparer = new IdEqualityComparer();

            var eIds = exportSet.Select(elem => elem.Id);
            var dIds = displacedElements.Select(id =>id );

            // Keeps only export-set ids that are also displaced in the view, distinct and in
            // export-set order; for example export {5,7,9} and displaced {7,9,11} give {7,9}.
            var displacedElementIds = eIds.Intersect(dIds, comparer);

            foreach (var id in displacedElementIds)
            {
                // Re-reads each element from the document; ids that no longer resolve are dropped.
                var element = DocumentHelper.getElement(m_revitDocument, id);
                if (element == null)
                    continue;

                elementsToDisplace.Add(element);
            }

            return elementsToDisplace;
        }

        public bool HasDisplacements
        {
            get { return (m_displacementElements != null) && (m_displacementElements.Count > 0); }
        }

        public bool HasDisplacedElements
        {
            get { return m_elementSet != null && m_elementSet.Count > 0; }
        }

        /// <summary>
        /// Unlike the static getDisplacement, this returns the positive absolute offset, not an
        /// inverse transform; an element with no owning displacement gives the zero vector.
        /// </summary>
        XYZ getDisplacement(Element tElement)
        {
            DisplacementElement disElem = findDisplacementElement(tElement);

            if (disElem == null)
            {
                return XYZ.Zero;
            }
            else
            {
                return disElem.GetAbsoluteDisplacement();
            }
        }

        /// <summary>
        /// First displacement element whose displaced-id list holds the element wins. The cost is
        /// the number of displacement elements times their id counts for each call.
        /// </summary>
        DisplacementElement findDisplacementElement(Element tElement)
        {
            var comparer = new IdEqualityComparer();
            foreach (var diplaceElem in m_displacementElements)
            {
                var dElems = diplaceElem.GetDisplacedElementIds();
                if (dElems.Contains(tElement.Id, comparer))
                {
                    return diplaceElem;
                }
            }

            return null;
        }


        /// <summary>
        /// Writes to displaceElements.js beside the project file, overwriting it unless append is
        /// true.
        /// </summary>
        public void wrriteDisplacementJS(Boolean append = false)
        {
            wrriteDisplacementJS(defaultNameJsDisplacements(), append);
        }

        public string defaultNameJsDisplacements()
        {
            // For a project saved as folder/model.rvt this gives folder/displaceElements.js.
            var projPath = Path.GetDirectoryName(m_revitDocument.PathName);
            var fullName = Path.Combine(projPath, "displaceElements.js");
            return fullName;
        }

        public string getDisplacementJS()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(js_cosntants);
            sb.AppendLine(js_TimeLineObject);
            sb.AppendLine(js_ExplodedViewObject_ini);
            // The generated function must come after the open ExplodedViewObject text and before
            // its closing text, because it is defined inside that function body.
            getDisplacementsOnElements(ref sb);
            sb.AppendLine(js_ExplodedViewObject_close);
            sb.AppendLine(js_createObjects);
            // AppendFormat is needed because the footer contains {0} for the project path and {1}
            // for the timestamp, with its literal braces doubled.
            sb.AppendFormat(js_closeFileFormat, m_revitDocument.PathName, DateTime.Now.ToString());
            return sb.ToString();
        }


        public void wrriteDisplacementJS(string fileName, Boolean append)
        {
           
            TextWriter tw = new StreamWriter(fileName, append);
            tw.WriteLine(js_cosntants);
            tw.WriteLine(js_TimeLineObject);
            tw.WriteLine(js_ExplodedViewObject_ini);
            writeDisplacementsOnElements(ref tw);
            tw.WriteLine(js_ExplodedViewObject_close);
            tw.WriteLine(js_createObjects);
            // This WriteLine overload treats the footer as a format string, turning the doubled
            // braces into single ones.
            tw.WriteLine(js_closeFileFormat, m_revitDocument.PathName, DateTime.Now.ToString());
            // Closing flushes the buffered text to disk; before this the file may be incomplete.
            tw.Close();
        }


        /// <summary>
        /// IN_OUT_FAC has its sign flipped on every startAnimation. The first press therefore moves
        /// meshes by the negated offset and the next press moves them back by the offset.
        /// </summary>
        static string js_cosntants = @"
var ONE_HALF = 0.5;
var PI       = 3.14159;
var IN_OUT_FAC  = 1.0;
";
        /// <summary>
        /// Timeline for one animation run. getValue is elapsed time over duration, clamped to 1,
        /// and a zero duration gives 1. After the time passes the duration, one more update marks
        /// ENDING and the next update stops it, so the last frame is drawn at value 1. Example
        /// ease-in-out: at value 0.5 it returns 0.5 - 0.5*cos(pi/2) = 0.5.
        /// </summary>
        static string js_TimeLineObject = @"
function TimeLineObject()
{
	timeLineOwner = this;
	
	var a = -1;
	var TIME_LINE_STAGE_STARTING    = a; a++;
	var TIME_LINE_STAGE_RUNNING     = a; a++;
	var TIME_LINE_STAGE_ENDING      = a; a++;
	var TIME_LINE_STAGE_NOT_RUNNING = a; a++;

	var stage         = TIME_LINE_STAGE_NOT_RUNNING;
	var running       = false;
	var timePassed    = 0.0;
	var duration      = 0.0;

	this.start = function( d )
	{
		stage         	= TIME_LINE_STAGE_STARTING;
		running       	= true;
		timePassed    	= 0.0;
		duration      	= d;
	}

	this.stop = function()
	{
		stage         	= TIME_LINE_STAGE_NOT_RUNNING;
		running       	= false;
	}

	this.update = function( deltaTime )
	{
		if ( running )
		{
			timePassed += deltaTime;

			if ( stage == TIME_LINE_STAGE_ENDING )
			{
				stage = TIME_LINE_STAGE_NOT_RUNNING;
				running = false;
			}
			else if ( timePassed > duration ) 
			{
				stage = TIME_LINE_STAGE_ENDING;
			} 
		}
	}

	this.getValue = function() 
	{ 
		if ( duration == 0.0 )
		{return 1.0;}
		else
		{
			var value = timePassed / duration;
			if ( value > 1.0 )
			{return 1.0;}
			else
			{return value; }
		}
	}

	this.getEaseInOutValue = function()
	{ 
		var value = timeLineOwner.getValue();
		return ONE_HALF - ONE_HALF * Math.cos( value * Math.PI ); 
	}

	this.getEaseInValue = function()
	{ 
		var value = timeLineOwner.getValue();
		return value * value; 
	}

	this.getEaseOutValue = function()
	{ 
		var value = timeLineOwner.getValue();
		return Math.sqrt( value ); 
	}
	this.getRunning = function() {return running;}
	this.getTimePassed = function() {return timePassed; }
}
";

        /// <summary>
        /// Opening half of ExplodedViewObject. It records each mesh's translation, by mesh index,
        /// as default, exploded and interpolated position. It registers a per-frame handler that
        /// sets each mesh to default plus (exploded - default) times the eased fraction, or, in
        /// springy mode, advances a damped velocity toward the exploded position. The text leaves
        /// the function body open so the generated function can be inserted.
        /// </summary>
        static string js_ExplodedViewObject_ini = @"
function ExplodedViewObject()
{
	explodedViewObject = this;
	var a = 0;
	var LINEAR_ANIMATION_RATE      = a; a++;
	var EASE_IN_ANIMATION_RATE     = a; a++;
	var EASE_OUT_ANIMATION_RATE    = a; a++;
	var EASE_IN_OUT_ANIMATION_RATE = a; a++;
	var SPRINGY_ANIMATION_RATE 	   = a;  

	var INITIAL_SPRINGY_RANDOMNESS = 0.2;
	var SPRING_FORCE               = 0.5;
	var SPRING_FRICTION            = 0.95;

	var animationTimeLine 	= new TimeLineObject();
	var numParts 		= scene.meshes.count;
	var defaultPosition 	= new Array( numParts );
	var explodedPosition 	= new Array( numParts );
	var interpolatedPosition	= new Array( numParts );
	var velocity		= new Array( numParts ); 

	var timeEventHandler 	= new TimeEventHandler();
	var duration    		= 2.0;
	var animationRate 		= EASE_IN_OUT_ANIMATION_RATE;
	var currentlyCycling 	= false;
	var cyclingMode	 	= false;


	for (var p=0; p<numParts; p++)
	{
		var mesh = scene.meshes.getByIndex(p);
		defaultPosition	  [p] = new Vector3();
		explodedPosition	  [p] = new Vector3();
		interpolatedPosition[p] = new Vector3();
		velocity            [p] = new Vector3();
		defaultPosition	  [p].set( mesh.transform.translation );
		explodedPosition	  [p].set( mesh.transform.translation ); 
		interpolatedPosition[p].set( mesh.transform.translation );
		velocity            [p].set3( 0.0, 0.0, 0.0 ); 
	}

	timeEventHandler.onTimeChange = true;
	timeEventHandler.onEvent = function( event )
	{
		if ( cyclingMode )
		{
			if ( currentlyCycling )
			{
				if ( ! animationTimeLine.getRunning() )
				{explodedViewObject.startAnimation();}
			}
		}

		if ( animationTimeLine.getRunning() )
		{
			animationTimeLine.update( event.deltaTime );
			var interpolationFraction = 0.0;

			if ( animationRate == EASE_IN_ANIMATION_RATE )
			{interpolationFraction = animationTimeLine.getEaseInValue();}
			else if ( animationRate == EASE_OUT_ANIMATION_RATE )
			{interpolationFraction = animationTimeLine.getEaseOutValue();}
			else if ( animationRate == EASE_IN_OUT_ANIMATION_RATE )
			{interpolationFraction = animationTimeLine.getEaseInOutValue();}
			else 
			{interpolationFraction = animationTimeLine.getValue();}

			for (var p=0; p<scene.meshes.count; p++)
			{
				var mesh = scene.meshes.getByIndex( p );
				var shiftVector = new Vector3();
				shiftVector.set( explodedPosition[p] );
				shiftVector.subtractInPlace( defaultPosition[p] );

				if ( animationRate == SPRINGY_ANIMATION_RATE )
				{
					var v = new Vector3();
					v.set( explodedPosition[p] );
					v.subtractInPlace( interpolatedPosition[p] );
					var force = SPRING_FORCE / ( 1.0 + duration );
					velocity[p].addScaledInPlace( v, force * event.deltaTime );
					velocity[p].scaleInPlace( SPRING_FRICTION );
					interpolatedPosition[p].addInPlace( velocity[p] );
					interpolatedPosition[p].addScaledInPlace( v, animationTimeLine.getEaseInValue() );
				}
				else
				{
					interpolatedPosition[p].set( defaultPosition[p] );
					interpolatedPosition[p].addScaledInPlace( shiftVector, interpolationFraction );
				}

				mesh.transform.setIdentity();
				mesh.transform.translateInPlace( interpolatedPosition[p] );

			}
		}
	}

	runtime.addEventHandler( timeEventHandler );

	this.saveAllMeshesAsDefaultConfiguration = function()
	{
		for (var p=0; p<scene.meshes.count; p++)
		{
			var mesh = scene.meshes.getByIndex( p );
			defaultPosition[p].set( mesh.transform.translation );
		}
	}
";
        /// <summary>
        /// Closing half of ExplodedViewObject. Changing the animation rate snaps meshes back to
        /// their default positions. startAnimation saves the current positions as default, flips
        /// IN_OUT_FAC and rebuilds the exploded positions, so each run starts from where the last
        /// one ended. The constructor itself calls the generated
        /// setExplodedConfigurationForAllMeshes, so that function must be present in the output.
        /// </summary>
        static string js_ExplodedViewObject_close = @"
   this.saveAllMeshesAsExplodedConfiguration = function()
	{
		for (var p=0; p<scene.meshes.count; p++)
		{
			var mesh = scene.meshes.getByIndex( p );
			explodedPosition[p].set( mesh.transform.translation );
		}
		currentlyCycling = false;  
	}

	this.setToDefaultConfiguration = function()
	{
		animationTimeLine.stop();

		for (var p=0; p<scene.meshes.count; p++)
		{
			var mesh = scene.meshes.getByIndex( p );
			mesh.transform.setIdentity();
			mesh.transform.translateInPlace( defaultPosition[p] ); 
			interpolatedPosition[p].set( defaultPosition[p] );
		}
		currentlyCycling = false;  
	}

	this.setToExplodedConfiguration = function()
	{
		animationTimeLine.stop();

		for (var p=0; p<scene.meshes.count; p++)
		{
			var mesh = scene.meshes.getByIndex( p );
			mesh.transform.setIdentity();
			mesh.transform.translateInPlace( explodedPosition[p] ); 
			interpolatedPosition[p].set( explodedPosition[p] );
		}
		currentlyCycling = false;  
	}

	this.setDuration = function( d )
	{
		duration = d;
		if (( cyclingMode ) &&  ( currentlyCycling ))
		{explodedViewObject.startAnimation();}
	}


	this.setAnimationRateToLinear = function()
	{
		animationRate = LINEAR_ANIMATION_RATE;
		explodedViewObject.setToDefaultConfiguration();
	}
	
	this.setAnimationRateToEaseIn = function()
	{
		animationRate = EASE_IN_ANIMATION_RATE;
		explodedViewObject.setToDefaultConfiguration();
	}
	
	this.setAnimationRateToEaseOut = function()
	{
		animationRate = EASE_OUT_ANIMATION_RATE;
		explodedViewObject.setToDefaultConfiguration();
	}
	
	this.setAnimationRateToEaseInOut = function()
	{
		animationRate = EASE_IN_OUT_ANIMATION_RATE;
		explodedViewObject.setToDefaultConfiguration();
	}
	
	this.setAnimationRateToSpringy = function()
	{
		animationRate = SPRINGY_ANIMATION_RATE;
		explodedViewObject.setToDefaultConfiguration();
	}

	this.setCycleToOnce = function()
	{
		cyclingMode = false;
		currentlyCycling = false;
	}

	this.setCycleToRepeating = function()
	{cyclingMode = true;}

	this.startAnimation = function()
	{
		if ( animationRate == SPRINGY_ANIMATION_RATE )
		{
			for (var p=0; p<scene.meshes.count; p++)
			{
				interpolatedPosition[p].set( defaultPosition[p] );
				velocity[p].set3
				( 
				-INITIAL_SPRINGY_RANDOMNESS * ONE_HALF + INITIAL_SPRINGY_RANDOMNESS * Math.random(),
				-INITIAL_SPRINGY_RANDOMNESS * ONE_HALF + INITIAL_SPRINGY_RANDOMNESS * Math.random(),
				-INITIAL_SPRINGY_RANDOMNESS * ONE_HALF + INITIAL_SPRINGY_RANDOMNESS * Math.random()
				);
			}
		}

		if ( cyclingMode )
		{currentlyCycling = true;}

		animationTimeLine.start( duration );

      // Displace in-out 
		saveAllMeshesAsDefaultConfiguration();
		IN_OUT_FAC= -IN_OUT_FAC;
		setExplodedConfigurationForAllMeshes();
	}

	this.saveAllMeshesAsDefaultConfiguration();
	this.setExplodedConfigurationForAllMeshes();
	
	return this;
} 
";

        /// <summary>
        /// Creates the tool and adds a custom "Displace" button; each press of that button runs
        /// startAnimation. Quotes are doubled because this is a verbatim C# string.
        /// </summary>
        static string js_createObjects = @"
var explodeTool=ExplodedViewObject();
explodeTool.saveAllMeshesAsDefaultConfiguration();
explodeTool.setExplodedConfigurationForAllMeshes();

var myToolHandler = new ToolEventHandler();
var disDrag=false;
myToolHandler.onEvent = function(ToolEvent)
{
	if (ToolEvent.toolName == ""bExp"")
	{
		explodeTool.startAnimation();
	}

//	if (ToolEvent.toolName == ""bStart"")
//	{
//		explodeTool.setToDefaultConfiguration();
//	}
}

runtime.addEventHandler(myToolHandler);
runtime.addCustomToolButton(""bExp"", ""Displace"", ""push button"");
//runtime.addCustomToolButton(""bStart"", ""Reset"", ""push button"");
";
        /// <summary>
        /// Used as a format string, so JavaScript braces are doubled. It sets every mesh to solid
        /// outline rendering and ends with a comment giving the project path and the time it was
        /// written.
        /// </summary>
        static string js_closeFileFormat = @"
var meshesInScene = scene.meshes.count;
for (var i=0; i < meshesInScene; i++)
{{
   scene.meshes.getByIndex(i).renderMode = ""solid outline"";
}}
//
//-----------------------------------------------------------------------------------
//-----------------------------------------------------------------------------------
//BrareRio 3D PDF Export
//Displaced Elements from Project: 
//{0}
//{1}
";

        /// <summary>
        /// Opens the generated function and its per-mesh loop; each element block is placed inside
        /// that loop.
        /// </summary>
        static string js_setExConfig_ini = @"
	this.setExplodedConfigurationForAllMeshes = function()
	{
		for (var p=0; p<scene.meshes.count; p++)
		{
			var mesh = scene.meshes.getByIndex( p );
			
";

        /// <summary>
        /// Closes the per-mesh loop and then the generated function.
        /// </summary>
        static string js_setExConfig_close = @"
   }
		currentlyCycling = false; 
	}
			
";

        /// <summary>
        /// Format arguments: {0} is the element id, matched as a whole number within the mesh name, and
        /// {1} to {3} are the offset's X, Y, Z. The "continue" means only the first matching block
        /// applies to a mesh.
        /// </summary>
        static string js_setExConfig_format = @"
         if(/(^|\D){0}(\D|$)/.test(mesh.name))
			{{
				var explodedVector = new Vector3();
				explodedVector.set({1},{2},{3}); 
            explodedVector.scaleInPlace(IN_OUT_FAC);
				explodedPosition[p].set(mesh.transform.translation.add(explodedVector));
            continue;
			}}
";
        void writeDisplacementsOnElements(ref TextWriter tw)
        {
            tw.WriteLine(js_setExConfig_ini);

            foreach (var elem in m_elementSet)
            {
                // The offset comes from the first displacement element holding this element,
                // scaled by the sense factor.
                var displacement = m_sense*getDisplacement(elem);
                // ToString follows the current culture. Replacing commas turns a value such as
                // "1,25" into the JavaScript number 1.25, since the values sit between commas in a
                // set(x,y,z) call.
                tw.WriteLine(js_setExConfig_format, elem.Id.IntegerValue.ToString(),
                                                    displacement.X.ToString().Replace(",", "."),
                                                    displacement.Y.ToString().Replace(",", "."),
                                                    displacement.Z.ToString().Replace(",", "."));
            }

            tw.WriteLine(js_setExConfig_close);

        }

        /// <summary>
        /// Same output as writeDisplacementsOnElements, appended to a string builder instead of a
        /// writer. Each block starts and ends with a newline from the format text, so blocks stay
        /// on separate lines.
        /// </summary>
        void getDisplacementsOnElements(ref StringBuilder sb)
        {
            sb.AppendLine(js_setExConfig_ini);

            foreach (var elem in m_elementSet)
            {

                var displacement = m_sense*getDisplacement(elem);
                sb.AppendFormat(js_setExConfig_format, elem.Id.IntegerValue.ToString(),
                                                    displacement.X.ToString().Replace(",", "."),
                                                    displacement.Y.ToString().Replace(",", "."),
                                                    displacement.Z.ToString().Replace(",", "."));
            }

            sb.AppendLine(js_setExConfig_close);
        }
    }
}
