/*
 * Runs an interactive editor for a blob mesh built from ellipsoid shapes, with tool panels, a 3D
 * canvas, file dialogs and an SVG slice export. Each frame, mainloop handles any pending file
 * dialog and lays out the panels. If the mesh is marked dirty, it rebuilds the mesh and the
 * cross-section slices. It then hands every hotspot to handler, which edits sliders, picks and
 * moves shapes, and fills the line and triangle layers that render draws later. The two methods
 * share the selection indices, the tool string and the dirty flag.
 */
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Input;
using System;
using System.Collections.Generic;
using OTK3._main;
using OTK3.io;
using OTK3.sdf;
using OTK3.basic;
using OTK3.mesh;
using OTK3.move;
using OTK3.layout;
using OTK3.shader;

namespace OTK3._apps {



  //-

  class App16_Shrinktube : App {


    public App16_Shrinktube() {
      title = "facehugger";
      // Moves the pick camera so it faces the origin at its current distance; the edit camera then
      // starts as a copy of it.
      adjustCam(boneMesh.pickCam0);
      editCam = boneMesh.pickCam0.clone();
      // The scene starts with one shape above the origin, so the mesh has something to wrap around
      // before anything is loaded.
      boneMesh.shapes.Add(new BuildObject(new Vector4(0, 0.3f, 0, 1), 0.5f));
      resetMesh();
      boneMesh.shrinkFac = 1;
      boneMesh.dirty = true;
      boneMesh.updateMesh();

      gfxPoints.pointSize = 4;
      gfxPoints.blend = BlendFunc.AddAlpha;
      gfxPoints.depthTest = false;

      gfxLines.blend = BlendFunc.AddAlpha;
      gfxLines.depthTest = false;
      gfxLines.depthWrite = false;

      gfxLaser.blend = BlendFunc.Normal;
      gfxLaser.lineWidth = 4;
      gfxLaser.depthTest = true;
      gfxLaser.depthWrite = false;
      
      gfxTexQuad.depthTest = gfxTexQuad.depthWrite = false;
      gfxTexQuad.blend = BlendFunc.Alpha;
      // The quad is written once here; the layer is never cleared afterwards, and render redraws
      // it with texMat each frame.
      gfxTexQuad.drawTexQuad( new System3D(0,0,0), 4,4, new Vector4(1,1,1,0.3f), 0,0,1,1 );

      gfxShapes.blend = BlendFunc.Alpha;
      gfxShapes.shader = texShader;

      _gfxSheets.shader = litShader;
      _gfxSheets.depthTest = true;
      _gfxSheets.depthWrite = true;


      // Fills circle with 30 points on the unit circle in the XY plane; because x uses sine and y
      // uses cosine, the first point is (0,1).
      float res = 30;
      for( int i=0; i<res; i++ ) {
        float x = (float) Math.Sin( ((float)i/res) * Math.PI*2 );
        float y = (float) Math.Cos( ((float)i/res) * Math.PI*2 );
        circle.Add( new Vector4(x,y,0,1) );
      }
    }



    Layout layout = new Layout(24);

    /// <summary>
    /// Either "edit" or "view", set through the layout's tool options; the space key only overrides
    /// it locally inside the canvas code.
    /// </summary>
    string selTool = "edit";

    BlobMesh boneMesh = new BlobMesh(40,40,"");

    /// <summary>
    /// Holds the edit camera's rotation with its translation cleared, so the texture quad turns
    /// with the view but stays at the origin.
    /// </summary>
    public System3D texMat = new System3D(0,0,0);
    System3D editCam = new System3D(0,0,-3);
    Steer steer = new Steer( InputType.DOLLY );
    View3D sceneView = new View3D(60, 0.01f, 10000.0f);
    View3D texView = new View3D(-1, 0.01f, 10000.0f);

    HWLayer gfxLines = new HWLayer(FillMode.Lines, BlendFunc.Normal);
    HWLayer gfxLaser = new HWLayer(FillMode.Lines, BlendFunc.Normal);
    HWLayer gfxPoints = new HWLayer(FillMode.Points, BlendFunc.Normal);
    HWLayer gfxTexQuad = new HWLayer(FillMode.Faces, BlendFunc.Normal);
    HWLayer gfxShapes = new HWLayer(FillMode.Faces, BlendFunc.Normal);
    HWLayer _gfxSheets = new HWLayer(FillMode.Faces, BlendFunc.Normal);
    HWShader texShader = ExampleShaders.getTexShader(false);
    HWShader litShader = ExampleShaders.getCubelightShader();
    bool tex = true;
    string inf = "ok";

    TriMesh mesh = new TriMesh();
    List<Vector4> circle = new List<Vector4>();
    /// <summary>
    /// overID is the hovered shape and selID the selected one, both indexes into boneMesh.shapes;
    /// -1 means none.
    /// </summary>
    int overID = -1;
    int selID = -1;

    bool showTube;
    bool mirror;
    bool adding;
    bool lit;
    bool cuts;
    /// <summary>
    /// World point grabbed on click; a drag moves the shape by how far the ray hit moves from this
    /// point.
    /// </summary>
    Vector4 mDown;

    /// <summary>
    /// Cut-plane position from the cutplane slider, in the 0..1 range, passed to polyCut as the
    /// first slice's X.
    /// </summary>
    float dx;

    /// <summary>
    /// Refilled by polyCut and written out by exportSlices, so an export uses the slices from the
    /// most recent cut.
    /// </summary>
    List<Polygon> polySlices = new List<Polygon>();


    /// <summary>
    /// Bounding extent of the mesh multiplied by the measures scale; the W, H and D labels show it.
    /// </summary>
    Vector3 size;

    //-

    string filename = "test.dat";
    MemStream2 file = new MemStream2();
    FileDialog dialog = new FileDialog();
    /// <summary>
    /// Pending dialog request as "mode:extension", such as "save:svg"; any non-empty value opens
    /// the file dialog in mainloop.
    /// </summary>
    string dlg = "";


    /// <summary>
    /// The selection is cleared and the edit camera reset even when loading fails, because the old
    /// indices may not match the new shape list.
    /// </summary>
    void load( string filename ) {
      MemStream2 data = new MemStream2();
      if (data.load(filename)) {
        boneMesh = new BlobMesh(data);
        this.filename = filename;
      }
      overID = selID = -1;
      editCam = boneMesh.pickCam0.clone();
    }

    void save( string filename ) {
      MemStream2 data = new MemStream2();
      boneMesh.serialize(data);
      data.save(filename);
      this.filename = filename;
    }

    void importPng( string filename ) {
      boneMesh.changeTex(filename+"");
    }

    void exportObj( string filename ) {
      boneMesh.exportObj( filename );
    }

    void exportSlices( string filename ) {
      // Millimetres per typographic point, so dividing by it turns millimetres into points.
      float mm2pt = 0.352778f;
      //A4:   210,297 – 595,28 * 841,89

      float A4w = 210 /mm2pt;
      float A4h = 297 /mm2pt;

      float sketchResize = 0.2f;

      // The offsets are half the A4 height (14.85) and width (10.5) in the same units as the
      // scaled vertices, so the model origin lands at the page centre once Y is flipped in
      // svgCoord.
      Vector4 sver = new Vector4( 0, -10*1.485f, 10*1.05f, 0 );
      



      System.IO.StreamWriter f = new System.IO.StreamWriter( filename );

      f.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
      f.WriteLine("<!-- Exported from Facehugger v0.1  -->");
      f.WriteLine("<!DOCTYPE svg PUBLIC \"-//W3C//DTD SVG 1.1//EN\" \"http://www.w3.org/Graphics/SVG/1.1/DTD/svg11.dtd\" [");
      f.WriteLine("    <!ENTITY ns_svg \"http://www.w3.org/2000/svg\">");
      f.WriteLine("    <!ENTITY ns_xlink \"http://www.w3.org/1999/xlink\">");
      f.WriteLine("]>");
      f.WriteLine("<svg  version=\"1.1\" id=\"Ebene_1\" xmlns=\"&ns_svg;\" xmlns:xlink=\"&ns_xlink;\" ");
      f.WriteLine("      xml:space=\"preserve\">");

      for( int i=0; i<polySlices.Count; i++ ) {
        Polygon pol = polySlices[i];

        string data = "";
        for( int j=0; j<pol.verts.Count; j++ ) {
          // Example with scale 10: Y 0.5 becomes 0.5·10·0.2 − 14.85 = −13.85, then ×10/0.352778 ≈
          // −392.6; Z 0.2 becomes 10.9, then ≈ 309.0.
          Vector4 sc = (pol.verts[j]*boneMesh.scale*sketchResize+sver)*10/mm2pt;
          data += svgCoord(sc)+" ";
        }
        // Each slice becomes one closed SVG polygon; the X coordinate is dropped, so every slice
        // is drawn flat in its own YZ plane.
        f.WriteLine( "<polygon fill=\"#FFFFFF\" stroke=\"#000000\" points=\""+data+"\"/>" );
      }


      f.WriteLine("</svg>");
      f.Close();
    }

    /// <summary>
    /// Writes Z as the SVG x and −Y as the SVG y, so up in the model is up on the page.
    /// </summary>
    string svgCoord( Vector4 v ) {

      // Rounds to three decimals. Under cultures that write a comma as the decimal separator, the
      // number string holds a comma; splitting on it and joining with "." gives the dot that SVG
      // needs, e.g. "308,98" becomes "308.98".
      string[] x = ( (Math.Round( v.Z*1000 )/1000) +"").Split(',' );
      string[] y = ( (Math.Round(-v.Y*1000 )/1000) +"").Split(',');

      return string.Join(".",x)+","+string.Join(".", y);

    }

    /// <summary>
    /// Refills mesh with a 2×2×2 cube centred on the origin.
    /// </summary>
    void resetMesh() {
      mesh.clear();
      int p0 = mesh.addPoint( new Vector4(-1,-1,-1,1), false );
      int p1 = mesh.addPoint( new Vector4( 1,-1,-1,1), false );
      int p2 = mesh.addPoint( new Vector4( 1, 1,-1,1), false );
      int p3 = mesh.addPoint( new Vector4(-1, 1,-1,1), false );
      int p4 = mesh.addPoint( new Vector4(-1,-1, 1,1), false );
      int p5 = mesh.addPoint( new Vector4( 1,-1, 1,1), false );
      int p6 = mesh.addPoint( new Vector4( 1, 1, 1,1), false );
      int p7 = mesh.addPoint( new Vector4(-1, 1, 1,1), false );
      // Each face is passed as two parallel edges in the same direction, not in winding order:
      // here p0→p1 along y=−1, then p3→p2 along y=1.
      mesh.addQuad( p0, p1, p3, p2, 1 );
      mesh.addQuad( p3, p2, p7, p6, 1 );
      mesh.addQuad( p7, p6, p4, p5, 1 );
      mesh.addQuad( p4, p5, p0, p1, 1 );
      mesh.addQuad( p1, p5, p2, p6, 1 );
      mesh.addQuad( p4, p0, p7, p3, 1 );
    }





    public override void mainloop( Rect viewport, InputData input ) {


      // The shape list can shrink or be replaced (delete, new, load), so out-of-range indices are
      // cleared before anything indexes with them.
      if( overID >= boneMesh.shapes.Count || selID >= boneMesh.shapes.Count ) {
        overID = selID = -1;
      }
      // "save:svg" gives filter "save" and filter2 "svg"; an empty dlg gives filter "" and filter2
      // "*".
      string[] tok = dlg.Split(':');
      string filter = tok[0]; 
      string filter2 = "*";
      if( tok.Length > 1 ) {
        filter2 = tok[1];
      }

      if( dlg != "" ) {
        dialog.show = true;
      }

      if( dialog.show ) {
        string file = dialog.browseFor( filter, filter2, viewport, input, true );
        if( dialog.exit ) {
          if( file != "" ) {
            // Dispatch needs an exact match on the whole request string; a cancelled dialog
            // returns "" and skips all of them.
            if( dlg == "open:blb" ) { load( file ); }
            if( dlg == "save:blb" ) { save( file ); }
            if( dlg == "open:png" ) { importPng( file ); }
            if( dlg == "save:obj" ) { exportObj( file ); }
            if( dlg == "save:svg" ) { exportSlices( file ); }
          }
          Console.WriteLine(file);
          dialog.exit = false;
          // Clearing the request stops the next frame from reopening the dialog.
          dlg = "";
        }
      }


      layout.clear(viewport);
      layout.divideH("","tools:frame------|tools2:frame------|canvas:canvas.|inspector:frame-----", 20);
      layout.divideV("tools","A.|B.|C.", 4);
      layout.divideV("tools2","D.|E.", 4);
      layout.divideV("A","info:label-|edit:tool-|view:tool-|-|reset view:button-|new pick cam:button-|showTube:button-|.");
      layout.divideV("B","add:button-|mirror:button-|hide:button-|invert hidden:button-|unhide all:button-|.");
      layout.divideV("C","tex:button-|lit:button-|cuts:button-|fac:hSlider-|smooth:hSlider-|inset:hSlider-|scaleX:hSlider-|scaleY:hSlider-|.");
      layout.divideV("D","cutplane:hSlider-|measures:hSlider-|w:label-|h:label-|d:label-|"+
                            "-|new:button-|load:button-|save:button-|import sketch:button-|reload sketch:button-|export obj:button-|export slices:button-|.");

      layout.divideV("E","depthfac:hSlider-|reload depth:button-|.");
      layout.divideV("inspector","x:hSlider-|y:hSlider-|z:hSlider-|rx:hSlider-|ry:hSlider-|rz:hSlider-|symmetrical:button-|smoothness:hSlider-|.", 4);

      // While dirty, the mesh is rebuilt and the slices recut each frame; the info label shows
      // "dirty" or "ok" to match.
      if( boneMesh.dirty ) {
        boneMesh.updateMesh();
        polyCut( boneMesh.field, dx );
        inf = "dirty";
      } else { 
        inf = "ok";
      }

      size = (boneMesh.maxW-boneMesh.minW)*boneMesh.scale;

      //-

      layout.processSurface(input, handler, !dialog.show );
      
      // The main layout is drawn first so the dialog's spots appear on top; processSurface is
      // given false for its last argument while the dialog is open.
      guiRenderer.draw( layout.spots, true );
      if( dialog.show ) {
        guiRenderer.draw( dialog.layout.spots, false );
      }

    }


    



    /// <summary>
    /// Called once per hotspot by processSurface. Each branch tests the spot's name, so only the
    /// matching controls change state; several branches also set boneMesh.dirty.
    /// </summary>
    void handler (Hotspot spot) {

      if( spot.name == "cutplane" ) {
        // The caption shows the cut position in scaled units to one decimal, e.g. dx 0.25 at scale
        // 10 reads "cutplane 2.5".
        dx = spot.hSlider(dx, 0,1, "cutplane "+( (Math.Round(dx*boneMesh.scale*10)/10)) );
      }
      if( spot.name == "measures" ) {
        boneMesh.scale = spot.hSlider(boneMesh.scale, 1,50);
      }
      if( spot.name == "w" ) {
        // The size is floored to one decimal, so 12.37 shows as "W: 12.3 cm".
        spot.caption = "W: "+( (Math.Floor(size.X*10)/10)) + " cm";
      }
      if( spot.name == "h" ) {
        spot.caption = "H: "+( (Math.Floor(size.Y*10)/10)) + " cm";
      }
      if( spot.name == "d" ) {
        spot.caption = "D: "+( (Math.Floor(size.Z*10)/10)) + " cm";
      }

      //-

      if( spot.name == "new" && spot.click ) {
        // Replacing the mesh invalidates every shape index, so the hover and selection are cleared
        // with it.
        boneMesh = new BlobMesh(40,40,"");
        selID = overID = -1;
      }
      if( spot.name == "load" && spot.click ) {
        dlg = "open:blb";
      }
      if( spot.name == "save" && spot.click ) {
        dlg = "save:blb";
      }
      if( spot.name == "import sketch" && spot.click ) {
        dlg = "open:png";
      }
      if( spot.name == "reload sketch" && spot.click ) {
        boneMesh.changeTex( boneMesh.texfile );
      }

      if( spot.name == "export obj" && spot.click ) {
        dlg = "save:obj";
      }
      if( spot.name == "export slices" && spot.click ) {
        dlg = "save:svg";
      }

      if( spot.name == "depthfac" ) {
        boneMesh.depthfac = spot.hSlider(boneMesh.depthfac, 0,1, "depthfac");
      }
      if( spot.name == "reload depth" && spot.click ) {
        boneMesh.changeDepth( boneMesh.depthfile );
      }
      if( spot.name == "lit" ) {
        lit = spot.checkbox( lit, "button" );
      }
      if( spot.name == "tex" ) {
        tex = spot.checkbox( tex, "button" );
      }
      if( spot.name == "cuts" ) {
        cuts = spot.checkbox( cuts, "button" );
      }
      if( spot.name == "fac" ) {
        boneMesh.shrinkFac = spot.hSlider( boneMesh.shrinkFac, 0, 1, "shrink" );
      }
      if( spot.name == "smooth" ) {
        boneMesh.smooth = spot.hSlider( boneMesh.smooth, 0, 1, "smooth" );
      }
      if( spot.name == "inset" ) {
        boneMesh.inset = spot.hSlider( boneMesh.inset, -1, 1, "inset" );
      }
      if( spot.name == "scaleX" ) {
        // The X slider drives X and Z together, so the tube keeps a round cross-section in the
        // horizontal plane.
        boneMesh.tubeScale.Z = boneMesh.tubeScale.X = spot.hSlider( boneMesh.tubeScale.X, 0.5f,3, "scaleX" );
      }
      if( spot.name == "scaleY" ) {
        boneMesh.tubeScale.Y = spot.hSlider( boneMesh.tubeScale.Y, 0.5f,8, "scaleY" );
      }
      if( spot.name=="fac" || spot.name=="depthfac" || spot.name=="smooth" ||
          spot.name=="inset" || spot.name=="scaleX" || spot.name=="scaleY" ) {
        // Mesh parameters mark the mesh dirty only while the slider is held, so no rebuild happens
        // for a spot that is merely drawn.
        if( spot.down ) {
          boneMesh.dirty = true;
        }
      }

      // Every inspector control, position or radius, triggers a rebuild while pressed.
      if( spot.parent != null && spot.parent.name=="inspector" && spot.down ) {
        boneMesh.dirty = true;
      }

      if( spot.name == "info" ) {
        spot.caption = inf;
      }


      //-

      if( spot.name == "showTube" ) {
        showTube =  spot.checkbox(showTube, "button" );
      }
      if( spot.type == "tool" ) {
        selTool = spot.option(selTool, "button");
      }
      //-

      if( selID > -1 ) {
        // The inspector sliders write straight into the selected shape object; the rebuild comes
        // from the dirty flag set above.
        BuildObject bo = boneMesh.shapes[ selID ];

        if( spot.name == "x" ) {
          bo.pos.X = spot.hSlider( bo.pos.X, -1, 1, "x" );
        }
        if( spot.name=="y" ) {
          bo.pos.Y = spot.hSlider( bo.pos.Y, -1, 1, "y" );
        }
        if( spot.name=="z" ) {
          bo.pos.Z = spot.hSlider( bo.pos.Z, -1, 1, "z" );
        }
        if( spot.name=="rx" ) {
          bo.radii.X = spot.hSlider( bo.radii.X, 0.01f, 1, "rx" );
          // When symmetrical is on, dragging one radius copies it to the other two, so the shape
          // stays a sphere.
          if( spot.down && bo.symmetrical ) {
            bo.radii.Z = bo.radii.Y = bo.radii.X;
          }
        }
        if( spot.name=="ry" ) {
          bo.radii.Y = spot.hSlider( bo.radii.Y, 0.01f, 1, "ry" );
          if( spot.down && bo.symmetrical ) {
            bo.radii.Z = bo.radii.X = bo.radii.Y;
          }
        }
        if( spot.name=="rz" ) {
          bo.radii.Z = spot.hSlider( bo.radii.Z, 0.01f, 1, "rz" );
          if( spot.down && bo.symmetrical ) {
            bo.radii.Y = bo.radii.X = bo.radii.Z;
          }
        }

        if( spot.name=="symmetrical" ) {
          bo.symmetrical = spot.checkbox( bo.symmetrical, "button" );
          if( bo.symmetrical ) {
            // Turning symmetrical on snaps Y and Z to the X radius at once.
            bo.radii.Z = bo.radii.Y = bo.radii.X;
          }
        }
        if( spot.name=="smoothness" ) {
          bo.smoothness = spot.hSlider( bo.smoothness, 0, 1 );
        }
        if( spot.name=="mirror" ) {
          mirror = spot.checkbox( mirror, "button" );
        }
        if( spot.name=="hide" ) {
          bo.hidden = spot.checkbox( bo.hidden, "button" );
        }
      } else {
        // This runs for every spot whenever nothing is selected, so mirror mode cannot survive
        // without a selection.
        mirror = false;
      }

      if( spot.name == "invert hidden" && spot.click ) {
        foreach( BuildObject o in boneMesh.shapes ) {
          o.hidden = !o.hidden;
        }
      }
      if( spot.name == "unhide all" && spot.click ) {
        foreach( BuildObject o in boneMesh.shapes ) {
          o.hidden = false;
        }
      }
      if( spot.name == "add" ) {
        adding = spot.checkbox( adding, "button" );
      }
      if( spot.name == "reset view" && spot.click ) {
        editCam = boneMesh.pickCam0.clone();
      }
      if( spot.name == "new pick cam" && spot.click ) {
        boneMesh.pickCam0 = editCam.clone();
        boneMesh.dirty = true;
      }

      if( spot.name == "canvas" ) {

        // Copies the camera rotation and zeroes the translation row.
        texMat.mat = editCam.mat;
        texMat.mat.Row3.Xyz *= 0;

        sceneView.resize( spot.rect, editCam );
        texView.resize( spot.rect );
        string tool = selTool;

        // Holding space switches to camera steering for this frame only; selTool itself stays the
        // same.
        if( spot.input.keys[Key.Space] ) { tool = "view"; }

        if( spot.focus && tool == "view" ) {
          steer.update( spot.input, 1,1 );
        }
        // Rotations are applied every frame and then damped by dim, so a drag keeps turning
        // briefly and slows down; adjustCam then pulls the camera back onto its orbit around the
        // origin.
        editCam.steer( steer.rotations*2 );
        steer.dim( 0.5f,0.5f,1 );
        adjustCam( editCam );


        gfxLines.clear();
        gfxLines.color( 0.5f,0.5f,0.5f, 1 );

        gfxPoints.clear();
        gfxPoints.color( 0.5f,0.6f,0.7f,0.5f );

        gfxShapes.clear();
        gfxLaser.clear();

        if( selTool=="edit" ) {
          gfxLines.color( 0.5f,0.5f,0.5f, 1 );
          gfxLines.drawBox( new System3D(0,0,0), 2,2,2, new Vector4(0.5f,0.5f,0.5f,1), 0,0,0,-1 );
          previewShapes( editCam );

          // In edit mode the slices are recut every frame, dirty or not, so the laser outlines
          // follow the cut-plane slider at once.
          polyCut( boneMesh.field, dx );



        }

        if( selTool == "view" ) {
          gfxLines.color( 0.5f,0.5f,0.5f,1 );
        }

        if( tool=="edit" ) {

          // pick shapes
          Ray3D pr = sceneView.screenRay( new Vector4(spot.input.mpos.X, spot.input.mpos.Y, 1,0) );
          float rd;
          // Returns the index of the shape under the mouse (or −1) and a ray parameter rd.
          int id = boneMesh.field2.pick( pr, 10, 0, out rd );

          // The hover is frozen while the button is held, so dragging over other shapes does not
          // change the target.
          if( !spot.down ) {
            overID = id;
          }
          // Remembers the picked surface point so the drag below can measure movement from it.
          if( spot.click ) {
            mDown = pr.rayAt( rd*10 );
          }
          // Any drag with a selection rebuilds the mesh, since the shape's position is about to
          // change.
          if( selID != -1 && spot.down ) {
            boneMesh.dirty = true;
          }

          BuildObject sel = null;
          BuildObject over = null;
          if( selID != -1 ) {
            sel = boneMesh.shapes[ selID ];
          }
          if( overID != -1 ) {
            over = boneMesh.shapes[ overID ];
          }
          // Hidden shapes cannot stay selected or hovered.
          if( sel != null && sel.hidden ) {
            sel = null;
            selID = -1;
          }
          if( over != null && over.hidden ) {
            over = null;
            overID = -1;
          }

          // Removing a shape shifts the later indices, so both indices are cleared even if nothing
          // was selected.
          if( spot.focus && (spot.input.keys[ Key.Delete ] || spot.input.keys[ Key.Back ]) ) {
            if( sel != null ) {
              boneMesh.shapes.Remove( sel );
            }
            sel = null;
            selID = overID = -1;
            boneMesh.dirty = true;
          }

          if( spot.click ) {
            // Mirror is one-shot: the hovered shape takes the selected shape's radii, symmetry and
            // position with X negated, e.g. (0.4,0.2,0) becomes (−0.4,0.2,0).
            if( mirror ) {
              if( sel != null && over != null ) {
                over.radii = sel.radii;
                over.pos = sel.pos;
                over.symmetrical = sel.symmetrical;
                over.pos.X *= -1;
              }
              mirror = false;
            } else
            if( adding ) {
              // New shapes are placed where the mouse ray meets the plane X=0, with radius 0.3,
              // and become the selection.
              Plane3D pl = new Plane3D( new Vector4(0,0,0,1), new Vector3(1,0,0) );
              Vector4 h;
              if( pl.rayHit( pr, out h ) ) {
                sel = new BuildObject( h, 0.3f );
                boneMesh.shapes.Add( sel );
                selID = boneMesh.shapes.Count-1;
              }
              adding = false;
            } else {
              // A click on empty space sets selID to −1, which clears the selection.
              selID = overID;
            }
            if( selID != -1 ) {
              sel = boneMesh.shapes[ selID ];
            } else {
              sel = null;
            }

          }

          // move x-parallel
          if( spot.down && selID != -1 ) {
            // The drag plane passes through the grab point with an X-facing normal, so shapes move
            // only in Y and Z and keep their X.
            Plane3D pl = new Plane3D( mDown, new Vector3(1,0,0) );
            Vector4 h;
            if( pl.rayHit( pr, out h ) ) {
              Vector3 dif = h.Xyz - mDown.Xyz;
              sel.pos.Xyz += dif;
              // Moving the grab point by the same delta makes the next frame's offset relative to
              // this frame rather than to the original click.
              mDown.Xyz += dif;
            }
          }
        }


        // preview
        if( showTube || selTool=="view" ) {

          gfxLines.color( 0,0.5f,1, 0.5f );
          gfxLines.color( 0,0.5f,1, 0.5f );

          Vector4 cw = new Vector4(1,1,1,1);
          // Walks the tube grid as cells with corners (i,j), (i+1,j), (i+1,j+1) and (i,j+1).
          for( int i=0; i<boneMesh.hres; i++ ) {
            for( int j=0; j<boneMesh.vres; j++ ) {

              int ij = boneMesh.id(i,  j   );
              int Ij = boneMesh.id(i+1,j   );
              int IJ = boneMesh.id(i+1,j+1 );
              int iJ = boneMesh.id(i,  j+1 );


              // Edit mode draws only two edges per cell as a wireframe; the shared edges come from
              // the neighbouring cells.
              if( selTool=="edit" ) {
                gfxLines.drawLine( boneMesh.sverts[ij], boneMesh.sverts[Ij] );
                gfxLines.drawLine( boneMesh.sverts[ij], boneMesh.sverts[iJ] );
              } else {
                // View mode sets showTube, so the wireframe stays on after switching back to edit.
                showTube = true;
                // Vertex attributes are written before each triangle; each cell becomes two
                // triangles, (ij,Ij,IJ) and (IJ,iJ,ij).
                gfxShapes.writeData( "vcolor", new Vector4[]{cw, cw, cw} );
                gfxShapes.writeData( "vtexcoord", new Vector4[]{boneMesh.uverts[ij], boneMesh.uverts[Ij], boneMesh.uverts[IJ]} );
                gfxShapes.writeData( "vnormal", new Vector3[]{boneMesh.nverts[ij], boneMesh.nverts[Ij], boneMesh.nverts[IJ]} );
                gfxShapes.writeTriangle( boneMesh.sverts[ij], boneMesh.sverts[Ij], boneMesh.sverts[IJ] );

                gfxShapes.writeData( "vcolor", new Vector4[]{cw, cw, cw} );
                gfxShapes.writeData( "vtexcoord", new Vector4[]{boneMesh.uverts[IJ], boneMesh.uverts[iJ], boneMesh.uverts[ij]} );
                gfxShapes.writeData( "vnormal", new Vector3[]{boneMesh.nverts[IJ], boneMesh.nverts[iJ], boneMesh.nverts[ij]} );
                gfxShapes.writeTriangle( boneMesh.sverts[IJ], boneMesh.sverts[iJ], boneMesh.sverts[ij] );
              }

            }
          }
        }


        gfxPoints.color( 0,0,0,0 );
        gfxPoints.drawPoint( new Vector4(0,0,0,1) );

      }

    }

    /// <summary>
    /// Places the camera at its current distance from the origin, back along its Row2 axis.
    /// Example: at (0,0,−3) with Row2 (1,0,0), dif is (0,0,3), d is 3, and the new position is
    /// (−3,0,0).
    /// </summary>
    void adjustCam( System3D cam ) {

      Vector4 cen = new Vector4(0,0,0,1);
      Vector3 dif = cen.Xyz -cam.mat.Row3.Xyz;
      float d = dif.Length;
      Vector3 d2 = cam.mat.Row2.Xyz*d;
      cam.mat.Row3.Xyz += dif-d2;

    }

    /// <summary>
    /// Draws each shape's outline sphere into the line layer. Colour shows its state: hidden is
    /// faint red, hovered is orange, and selected is pale yellow, which wins because it is set
    /// last.
    /// </summary>
    void previewShapes( System3D cam ) {
      Vector4 cRed = new Vector4(1,0,0,1);
      Vector4 cRedFaint = new Vector4(1,0,0,0.2f);
      Vector4 cOrange = new Vector4(1,0.5f,0,1);
      Vector4 cPaleYellow = new Vector4(1,1,0.5f,1);
      Vector4 cWhite = new Vector4(1,1,1,1);

      System3D cameraC = cam.clone();

      for( int i=0; i<boneMesh.shapes.Count; i++ ) {
        Vector4 dif = new Vector4(0,0,0,1);

        BuildObject p = boneMesh.shapes[i];

        dif = p.pos;

        cameraC.mat.Row3 = new Vector4( dif.Xyz, 1 );


        // The hovered and selected shapes get a white line to their projection on X=0, the plane
        // that mirroring reflects across.
        if( i==overID || i==selID ) {
          gfxLines.color( cWhite );
          Vector4 pos2 = dif;
          pos2.X = 0;
          gfxLines.drawLine( dif, pos2 );
        }


        gfxLines.color( p.hidden ? cRedFaint : cRed );
        if( i==overID ) {
          gfxLines.color( cOrange );
        }
        if( i==selID ) {
          gfxLines.color( cPaleYellow );
        }
        gfxLines.drawPreviewSphere( p.pos, p.radii, 100 );

        if( p.pos.X == 0 ) {
          System3D camerad = new System3D( p.pos );
          camerad.steer( 0,90,0 );
        }
      }

    }



    /// <summary>
    /// Traces one profile at X=dx with 60 rays running from Z=−1 to Z=1 and draws the hit points as
    /// a polyline.
    /// </summary>
    void xcenterLine( SDF field, float dx ) {
      gfxLaser.clear();
      gfxLaser.color( 1,0,0,1 );

      float res = 60;
      Vector4 op= new Vector4();
      for( int j=0; j<res; j++ ) {
        // Spreads the rays over Y from −1 towards 1; j=15 gives d=−0.5.
        float d = j/res*2 - 1;

        Vector4 p1 = new Vector4( dx, d, -1, 1 );
        Vector4 p2 = new Vector4( dx, d, 1, 1 );

        float f = field.castRay( p1, p2 );
        // A fraction of 1 or more is treated as a miss, and the point falls back to the middle of
        // the ray.
        if( f >= 1 ) { f = 0.5f; }
        p1 = p1 + (p2-p1)*f;

        if( j > 0 ) {
          gfxLaser.drawLine( op, p1 );
        }
        op = p1;
      }

    }

    /// <summary>
    /// Cuts six slices across X, spaced every 11 scaled units starting at the cutplane value ddx.
    /// </summary>
    void polyCut( SDF field, float ddx ) {
      gfxLaser.clear();
      gfxLaser.color( 1,0,0,1 );

      // Slices are rebuilt from scratch, so exportSlices sees only the latest cut.
      polySlices.Clear();

      int res = 100;

      System3D camRot = boneMesh.pickCam0.clone();
      camRot.mat.Row3 = new Vector4(0,0,0,1);
      // Inverse of the pick camera's rotation alone; it moves points into the camera's frame
      // without its translation.
      Matrix4 camCoord = camRot.mat.Inverted();

      Vector4 o = boneMesh.pickCam0.mat.Row3;
      o = o*camCoord;

      Plane3D pl = new Plane3D( new Vector4(0,0,0,1), new Vector3(0,0,-1) );

      for( int j=0; j<6; j++ ) {
        float step = 11;
        // Example: ddx 0.1 at scale 50 gives slices at X = 0.1, 0.32, 0.54, and so on.
        float sx = ddx + ((j*step)  )/boneMesh.scale;
        Vector4 op = new Vector4();
        Polygon pol = new Polygon(new Vector4[]{} );

        // The loop runs res+1 times, so the last sample repeats the first and closes the polygon.
        for( int i=0; i<=res; i++ ) {
          float dz = (float) Math.Sin( ((float)i/res) * Math.PI*2 );
          float dy = (float) Math.Cos( ((float)i/res) * Math.PI*2 );
          Vector4 p1 = new Vector4( 0, dy, dz, 1 );
          Vector4 p2 = new Vector4( 0,-dy,-dz, 1 );

          p1.X = sx;
          p2.X = sx;

          // Each ray runs from a point on the unit circle to the opposite point through the X
          // axis, and the returned fraction locates the surface along it.
          float f = field.castRay( p1, p2, boneMesh.inset );
          if( f >= 1 ) { f = 0.5f; }
          // shrinkFac blends the point from the circle (0) to the found surface (1); a miss lands
          // on the axis midpoint.
          p1 = p1 + (p2-p1)*f*boneMesh.shrinkFac;

          Vector4 p0 = p1;
          // Mirroring into +X makes both halves of the model sample the same spot of the depth
          // image.
          if( p0.X < 0 ) { p0.X *= -1; }
          p0 *= camCoord;
          // Projects the point along the pick camera's view onto the plane z=0, giving the image
          // coordinates used to read texDepth.
          p0 = boneMesh.pickRay( pl, o, p0 );

          // Mid-grey (0.5) means no offset; a pixel of 0.8 with depthfac 0.5 gives 0.15.
          float depth = (boneMesh.texDepth.getPixel( p0.Xy ).X - 0.5f)*boneMesh.depthfac;

          Vector3 grad = field.getGradient( p1 )*-1;

          // Pushes the point along the negative field gradient by that depth.
          Vector4 dep = p1 + new Vector4( grad, 0 )*depth;

          if( i > 0 ) {
            gfxLaser.drawLine( op, dep );
          }
          op = dep;

          pol.Add( dep );
        }
        polySlices.Add( pol );
      }

      _gfxSheets.clear();
      _gfxSheets.color( 1,1,1,1 );
    }




    //-


    public override void render(HWRenderer renderer) {

      // Draws the scene layers in order, then the GUI last so it stays on top.
      renderer.clearScreen( 0.3f, true );
      renderer.setViewport( sceneView, null );


      // The lit toggle swaps the shader of the tube layer before its matrix and sampler are set,
      // so those values go to the shader in use.
      if( lit ) {
        gfxShapes.shader = litShader;
      } else {
        gfxShapes.shader = texShader;
      }
      gfxShapes.shader.setMatrix( "mdl2", editCam.mat.Inverted() );

      // The sketch quad appears only in edit mode with tex on; view mode instead draws the tube
      // triangles, textured with tex or wtex.
      if( selTool=="edit" ) {
        gfxTexQuad.shader.setSampler( "diffuse", boneMesh.tex );
        if( tex ) {
          renderer.drawLayer( gfxTexQuad, 0, texMat );
        }
      }
      if( selTool=="view" ) {
        gfxShapes.shader.setSampler( "diffuse", tex ? boneMesh.tex : boneMesh.wtex );
        renderer.drawLayer( gfxShapes, 0);


      }




      renderer.drawLayer( gfxLines, 0 );
      renderer.drawLayer( gfxPoints, 0 );




      // Slice outlines are filled every frame but drawn only while cuts is on.
      if( cuts ) {
        renderer.drawLayer( gfxLaser, 0 );
      }
      guiRenderer.render( guiView, renderer, null );
 


    }



  }
}
