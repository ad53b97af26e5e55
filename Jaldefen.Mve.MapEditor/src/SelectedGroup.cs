namespace Jaldefen.Mve.MapEditor
{
    using System;
    using System.Collections;                       //ArrayList , Hashtable
    using System.Windows.Forms;                     //Control.ModifierKeys
    using System.Drawing;                           //Point

    using Jaldefen.Mve.Core;                             //.

    /// <summary>
    /// Trida slouzi k uchovani skupiny vybranych objektu
    /// </summary>
    public class SelectedGroup
    {
        private GMap gMap;                      //instance base editor

        //skupina vybranych objektu
        private ArrayList gModules = new ArrayList(5);
        private ArrayList gConnections = new ArrayList(10);
        private ArrayList gControlPoints = new ArrayList(15);

        //seznamy pro CTRL selection
        private ArrayList lastGModules = new ArrayList();
        private ArrayList lastGConnections = new ArrayList();
        private ArrayList lastGControlPoints = new ArrayList();


        //CONSTRUCTOR
        internal SelectedGroup(GMap gMap) => this.gMap = gMap;


        //FUNKCE PRO PŘIDÁVÁNÍ PRVKŮ DO SKUPINY VYBRANÝCH

        internal void SelectModule(GModule gModule)
        {
            if (!gModules.Contains(gModule))
            {
                gModules.Add(gModule);
                ActivateItems();
            }
        }

        internal void SelectConnection(GConnection gConnection)
        {
            if (!gConnections.Contains(gConnection))
            {
                gConnections.Add(gConnection);
                ActivateItems();
            }
        }

        internal void SelectControlPoint(GControlPoint gControlPoint)
        {
            if (!gControlPoints.Contains(gControlPoint))
            {
                gControlPoints.Add(gControlPoint);
                ActivateItems();
            }
        }


        //ODSTRANĚNÍ PRVKU ZE SEZNAFU VYNRANÝCH PRVKŮ

        internal void UnselectModule(GModule gModule)
        {
            gModules.Remove(gModule);
            ActivateItems();
        }

        internal void UnselectConnection(GConnection gConnection)
        {
            gConnections.Remove(gConnection);
            ActivateItems();
        }

        internal void UnselectControlPoint(GControlPoint gControlPoint)
        {
            gControlPoints.Remove(gControlPoint);
            ActivateItems();
        }


        //Funkce umístí všechny prvky na plátně do skupiny vybraných prvků
        internal void SelectAll()
        {
            //vyprázdní seznamy, aby žádný prvek nebyl vybrán dvakrát
            gModules.Clear();
            gConnections.Clear();
            gControlPoints.Clear();

            //projde všechny moduly
            foreach (GModule module in gMap.Controls)
                gModules.Add(module);

            //projde všechny spojnice a do skupiny přidá spojnice i body
            foreach (GConnection connection in gMap.GConnections)
            {
                for (int i = 0; i < connection.Count; i++)
                    gControlPoints.Add(connection[i]);

                gConnections.Add(connection);
            }

            ActivateItems();
        }


        //Funkce vyprázdní seznamy vybraných prvků
        internal void UnselectAll()
        {
            gModules.Clear();
            gConnections.Clear();
            gControlPoints.Clear();

            gMap.MapEditor.ActivateEditItems(false, ModuleItems.None);
        }


        //Funkce aktualizuje seznamy vybraných prvků s ohledem na modifikátory
        internal void ModifierSelection(object obj)
        {
            ArrayList group;
            if (obj is GModule) group = gModules;
            else if (obj is GConnection) group = gConnections;
            else if (obj is GControlPoint) group = gControlPoints;
            else return; 
        
            //pokud je zmáčknutý CTRL
            if ((Control.ModifierKeys & Keys.Control) != 0)
            {                        
                if (group.Contains(obj)) group.Remove(obj);
                else group.Add(obj);
            }
            else if(!group.Contains(obj))
            {
                gModules.Clear();
                gConnections.Clear();
                gControlPoints.Clear();

                group.Add(obj);
            }

            ActivateItems();
        }

        ///Funkce zkopíruje seznamy pro CTRL selection
        internal void StartMouseSelection()
        {
            lastGModules       = new ArrayList(gModules);
            lastGConnections   = new ArrayList(gConnections);
            lastGControlPoints = new ArrayList(gControlPoints);
        }


        //FUNKCE PRO UPDATE SKUPINY VYBRANÝCH PRVKŮ PŘI KLIKNUTÍ+TAŽENÍ

        //Funkce aktualizuje seznamy pro daný výřez [x1,y1,x2,y2]
	    private void MouseSelection_NONE(int x1, int y1, int x2, int y2) 
        {
            bool selectConnection;    //vyber celé spoje (v rámci selection)?
            
		    int X1 = x1 - gMap.AutoScrollPosition.X;
		    int X2 = x2 - gMap.AutoScrollPosition.X;
		    int Y1 = y1 - gMap.AutoScrollPosition.Y;
		    int Y2 = y2 - gMap.AutoScrollPosition.Y;
		
		
		    //prohledá moduly
            foreach(GModule gModuleX in gMap.Controls)
            {
                if (gModuleX.Left >= x1 && gModuleX.Top >= y1 && gModuleX.Right <= x2 && gModuleX.Bottom <= y2)
                {
                    if (!gModules.Contains(gModuleX)) gModules.Add(gModuleX);
                }
                else gModules.Remove(gModuleX);
            }

		    //prohledá spojnice i body
            foreach(GConnection gConnectionX in gMap.GConnections)
            {							
                selectConnection = true;
                for (int k = 0; k < gConnectionX.Count; k++)
                {
                    if (gConnectionX[k].X >= X1 && gConnectionX[k].X <= X2 && gConnectionX[k].Y >= Y1 && gConnectionX[k].Y <= Y2)
                    {                        
                        if (!gControlPoints.Contains(gConnectionX[k]))  gControlPoints.Add(gConnectionX[k]);
                    }
                    else
                    {
                        gControlPoints.Remove(gConnectionX[k]);
                        selectConnection = false;
                    }
                }

                //selekce celé spojnice
                Point a = gConnectionX.GInPort.PinOnMap;
                Point b = gConnectionX.GOutPort.PinOnMap;

                if (selectConnection                              &&
                    a.X >= x1 && a.X <= x2 && a.Y >= y1 && a.Y <= y2 &&
                    b.X >= x1 && b.X <= x2 && b.Y >= y1 && b.Y <= y2 )
                {
                    if (!gConnections.Contains(gConnectionX)) gConnections.Add(gConnectionX);
                }
                else gConnections.Remove(gConnectionX);
            }
	    }


        //Funkce aktualizuje seznamy pro daný výřez [x1,y1,x2,y2] s použitím CTRL
        private void MouseSelection_CTRL(int x1, int y1, int x2, int y2) 
        {
            bool selectConnection, pointInside;
            Point a1, a2;

            int X1 = x1 - gMap.AutoScrollPosition.X;
            int X2 = x2 - gMap.AutoScrollPosition.X;
            int Y1 = y1 - gMap.AutoScrollPosition.Y;
            int Y2 = y2 - gMap.AutoScrollPosition.Y;


            //prohledá a invertuje moduly
            foreach (GModule gModuleX in gMap.Controls)
            {
                if (lastGModules.Contains(gModuleX) ^ (gModuleX.Left >= x1 && gModuleX.Top >= y1 && gModuleX.Right <= x2 && gModuleX.Bottom <= y2))
                {
                    if (!gModules.Contains(gModuleX)) gModules.Add(gModuleX);
                }
                else gModules.Remove(gModuleX);
            }


            //prohledá spojnice i body
            foreach (GConnection gConnectionX in gMap.GConnections)
            {
                selectConnection = true;
                for (int k = 0; k < gConnectionX.Count; k++)
                {
                    pointInside = gConnectionX[k].X >= X1 && gConnectionX[k].X <= X2 && gConnectionX[k].Y >= Y1 && gConnectionX[k].Y <= Y2;
                    selectConnection &= pointInside;

                    if (lastGControlPoints.Contains(gConnectionX[k]) ^ pointInside) { if (!gControlPoints.Contains(gConnectionX[k])) gControlPoints.Add(gConnectionX[k]); }
                    else gControlPoints.Remove(gConnectionX[k]);
                }

                a1 = gConnectionX.GInPort.PinOnMap;
                a2 = gConnectionX.GOutPort.PinOnMap;

                if (lastGConnections.Contains(gConnectionX) ^ (
                    selectConnection &&
                    a1.X >= x1 && a1.X <= x2 && a1.Y >= y1 && a1.Y <= y2 &&
                    a2.X >= x1 && a2.X <= x2 && a2.Y >= y1 && a2.Y <= y2
                    ))
                {
                    if(!gConnections.Contains(gConnectionX)) gConnections.Add(gConnectionX);
                }
                else gConnections.Remove(gConnectionX);
 
            }
        }


        //Aktualizace selekce dle vybraného modulu
        internal void MouseSelection(int x1, int y1, int x2, int y2) 
        {
            //pokud je zmáčknutý CTRL
            if ((Control.ModifierKeys & Keys.Control) != 0) MouseSelection_CTRL(x1,y1,x2,y2); 

            //jinak
            else MouseSelection_NONE(x1,y1,x2,y2); 

            //aktivace toolbaru
            ActivateItems();
        }


        //FUNKCE PRO EDIT MODE

        //Funkce posune control point (if daný control point nenční součastí selekce)
        private void MoveInDirection(GControlPoint gControlPoint, int plain, Size offset)
        {
            //pokud daný control point není ve skupině vybraných
            if (gControlPoints.Contains(gControlPoint)) return;

            //if se jedná o horizontální směr
            if (plain == 0) gControlPoint.Y += offset.Height;

            //if se jedná o vertikální směr
            else gControlPoint.X += offset.Width;
        }


        //Pohyb s body sousedicí s danými moduly
        private void MoveAdjancetControlPoints(GModule gModule, Size offset)
        {
            foreach (Control p in gModule.Controls)
            {
                //ošetření na samotný GPort (samotného modulu)
                if (p is GPort gPort)
                {
                    int plain = gPort.Port.Position;
                    if (plain == -1)    //if je position nastavena na NULL
                        plain = gModule.Orientation % 2;
                    else
                        plain = (plain + gModule.Orientation) % 2;

                    //pokud se jedná o vstupní port
                    if (gPort is GInPort inPort)
                    {  
                        //získání spojnice
                        GConnection gConnection = inPort.Link;
                        if (gConnection != null && gConnection.Count > 0) MoveInDirection(gConnection[gConnection.Count - 1], plain, offset);
                     
                    }

                    //pokud se jedná o výstupní port
                    else foreach (GConnection connection in (gPort as GOutPort).GConnections) if (connection.Count > 0) MoveInDirection(connection[0], plain, offset);
                    
                }
            }
        }


        //posuv všech prvků ze skupiny vybraných o vektor offset
        internal void Move(Size offset)
        {
            foreach (GModule gModule in gModules) 
            {
                gModule.Location += offset;                         //posuv modulu
                if (gMap.MapEditor.MoveAdjancetControlPoints)       //if je zapnuto větvení spojnic
                    this.MoveAdjancetControlPoints(gModule, offset);    //posuv i bodů na okolních spojnicích
            }

            foreach (GControlPoint gControlPoint in gControlPoints) gControlPoint.Point += offset; //offsetovani vsechny vybrane control pointy

            gMap.Refresh();
        }    


        //Funkce otočí vybrané moduly o 90° doprava
        internal void Rotate()
        {
            //pro všechny vybrané moduly provede RotateRight
		    gMap.RefreshAllow = false;

            foreach(GModule gModule in gModules)
            {
                int orientation = gModule.Orientation - 1;
                if (orientation < 0) orientation = 3;
                gModule.Orientation = orientation;
            }

		    gMap.RefreshAllow = true;
	    }


        //Funkce odstraní prvky ze skupiny vybraných prvků.
        internal void Remove()
        {
            gMap.RefreshAllow = false;
            //odstaneni z Map vsech selectovanych control pointu
            foreach (GControlPoint gControlPoint in gControlPoints)
            {
                try{
                        gMap.RemoveControlPoint(gControlPoint);  //odstranenni bodu
                }
                catch(Exception e){ MapEditor.ErrorDialog(gMap.MapEditor, e, ExceptionState.Error); }
            }


                //odstaneni z Map vsech selectovanych spoju (se vsemi svymi body - ty nebyli selectovane, ale musi byt smazany)
            foreach (GConnection gConnection in gConnections)
            {
                try{
                    gMap.RemoveConnection(gConnection); 	    //odstraneni spoju
                }
                catch(Exception e){ MapEditor.ErrorDialog(gMap.MapEditor, e, ExceptionState.Error); }
            }

	
				//odstaneni z Map vsech selectovanych modulu (a jejich spoju)
            for(int i = 0; i < gModules.Count; i++)
            {
                try{
                    gMap.RemoveModule((GModule)gModules[i]);	        //odstraneni modulu (vcetne portu a spoju)
                }
                catch(Exception e){ MapEditor.ErrorDialog(gMap.MapEditor, e, ExceptionState.Error); }
            }
		
			//zruseni vsech seznamu
		    gConnections.Clear();
		    gControlPoints.Clear();
		    gModules.Clear();
		    gMap.RefreshAllow = true;

            ActivateItems();
	    }


        //Funkce vystřihne prvky ze skupiny vybraných prvků.
        internal MapCopy Cut()
        {
            MapCopy mapCopy = Copy();
            Remove();
            return mapCopy;
        }


        //kopirovani skupiny modulu
        private GroupCopy CopyModuleGroup(ModuleGroup moduleGroup, MapCopy mapCopy)
        {
            GroupCopy groupCopy;
            groupCopy.groupID     = moduleGroup.Name;
            groupCopy.position    = moduleGroup.Position;
            groupCopy.orientation = moduleGroup.Orientation;
            groupCopy.modules     = new string[moduleGroup.Modules.Count];
            groupCopy.visible     = false;

            int i = 0;
            foreach (Module module in moduleGroup.Modules)
            {
                groupCopy.modules[i++] = module.Name;

                if (module.isGroup)
                {
                    GroupCopy childGroupCopy = CopyModuleGroup(module as ModuleGroup, mapCopy);
                    childGroupCopy.visible = false;
                    mapCopy.groups.Add(childGroupCopy);
                }

                try
                {
                    //moduly vnořené skupiny kopíruje rekurze, zde jen její spoje uvnitř této skupiny
                    if (!module.isGroup)
                    {
                        ModuleCopy moduleCopy;
                        moduleCopy.module = module.DeepCopy();
                        moduleCopy.visible = false;
                        mapCopy.modules.Add(moduleCopy);
                    }

                    foreach (InPort inPort in module.InPorts)
                    {
                        if (inPort.Link == null) continue;

                        if (moduleGroup.ContainsInPort(inPort)) continue;

                        try
                        {
                            ConnectionCopy connectionCopy;
                            connectionCopy.inModule = inPort.Owner.Name;
                            connectionCopy.inPort = inPort.Name;

                            connectionCopy.outModule = inPort.Link.Owner.Name;
                            connectionCopy.outPort = inPort.Link.Name;

                            connectionCopy.visible = false;
                            connectionCopy.points = new Point[inPort.Path.Count];

                            for (int j = 0; j < inPort.Path.Count; j++) connectionCopy.points[j] = ((ControlPoint)inPort.Path[j]).Point;
                            mapCopy.connections.Add(connectionCopy);
                        }

                        catch (Exception e) { MapEditor.ErrorDialog(gMap.MapEditor, e, ExceptionState.Error); }
                    }
                }
                catch (Exception e) { MapEditor.ErrorDialog(gMap.MapEditor, e, ExceptionState.Error); }
            }

            return groupCopy;
        }

        //Funkce vytvoøí kopii všech vybraných prvkù.
        internal MapCopy Copy()
        {
            MapCopy mapCopy;
            mapCopy.modules = new ArrayList();
            mapCopy.groups = new ArrayList();
            mapCopy.connections = new ArrayList();

            //skopíruje všechny oznaèené moduly
            foreach (GModule gModule in gModules)
            {
                try
                {
                    if (gModule.Module.isGroup)
                    {
                        GroupCopy groupCopy = CopyModuleGroup(gModule.Module as ModuleGroup, mapCopy);
                        groupCopy.visible = true;
                        mapCopy.groups.Add(groupCopy);

                    }
                    else
                    {
                        ModuleCopy moduleCopy;
                        moduleCopy.module = gModule.Module.DeepCopy();
                        moduleCopy.visible = true;
                        mapCopy.modules.Add(moduleCopy);
                    }
                }

                catch (Exception e)
                {
                    MapEditor.ErrorDialog(gMap.MapEditor, e, ExceptionState.Error);
                }
            }


            //skopíruje všechny oznaèené spoje
            foreach (GConnection gConnection in gConnections)
            {
                try
                {
                    ConnectionCopy connectionCopy;

                    connectionCopy.inModule = gConnection.GInPort.InPort.Owner.Name;
                    connectionCopy.inPort = gConnection.GInPort.InPort.Name;

                    connectionCopy.outModule = gConnection.GOutPort.OutPort.Owner.Name;
                    connectionCopy.outPort = gConnection.GOutPort.OutPort.Name;

                    connectionCopy.visible = true;

                    //nakopíruje oznaèené vrcholy
                    ArrayList points = new ArrayList();
                    for (int i = 0; i < gConnection.Count; i++) if (gControlPoints.Contains(gConnection[i])) points.Add(gConnection[i].Point);
                    connectionCopy.points = points.ToArray(typeof(Point)) as Point[]; ;
                    mapCopy.connections.Add(connectionCopy);
                }

                catch (Exception e)
                {
                    MapEditor.ErrorDialog(gMap.MapEditor, e, ExceptionState.Error);
                }
            }

            return mapCopy;
        }


        //Funkce vloží kopii prvkù do stránky.
        internal void Paste(MapCopy mapCopy)
        {
            gMap.RefreshAllow = false;

            //vyèištìní selekce
            UnselectAll();

            //najde minimalni souøadnici mezi module (pokud existuje)
            Point offset = new Point(int.MaxValue, int.MaxValue);

            //hledá v modulech
            foreach (ModuleCopy moduleCopy in mapCopy.modules)
                if (moduleCopy.visible)
                {
                    if (moduleCopy.module.Position.X < offset.X) offset.X = moduleCopy.module.Position.X;
                    if (moduleCopy.module.Position.Y < offset.Y) offset.Y = moduleCopy.module.Position.Y;
                }

            //projde všechny skupiny modulu
            foreach (GroupCopy groupCopy in mapCopy.groups)
                if (groupCopy.visible)
                {
                    if (groupCopy.position.X < offset.X) offset.X = groupCopy.position.X;
                    if (groupCopy.position.Y < offset.Y) offset.Y = groupCopy.position.Y;
                }

            offset = gMap.AutoScrollPosition - (Size)offset;


            //---vložení schránky

            //pomocná hashtable pro old a new module name
            Hashtable hashtable = new Hashtable(100);

            // 1) vložení modulu
            foreach (ModuleCopy moduleCopy in mapCopy.modules)
            {
                try
                {
                    Module module = moduleCopy.module.DeepCopy();
                    module.Position += (Size)offset;

                    gMap.MapModule.RenameToNonDuplicateName(module, module.Name, true);
                    gMap.MapModule.AddModule(module);

                    if (moduleCopy.visible)
                    {
                        GModule gModule = gMap.AddModule(module);
                        SelectModule(gModule);
                    }

                    hashtable.Add(moduleCopy.module.Name, module.Name);
                }

                catch (Exception e)
                {
                    MapEditor.ErrorDialog(gMap.MapEditor, e, ExceptionState.Error);
                }
            }

            // 2) vložení spojù
            ArrayList list = new ArrayList(mapCopy.connections);          //vytvoøení pracovního seznamu


            //seznam pro pøidávání do selection, pro modul ve skupinì (vnoøené skupiny)
            ArrayList visibleConnections = new ArrayList(30);

            bool found;
            do
            {
                found = false;
                foreach (ConnectionCopy connectionCopy in list)
                    try
                    {
                        //zkusí najít jména modulù, pøes které je spoj veden
                        string inModule = hashtable[connectionCopy.inModule] as string;
                        string outModule = hashtable[connectionCopy.outModule] as string;

                        if (inModule != null && outModule != null)
                        {
                            //získání odkazù na moduly, porty
                            Module module1 = gMap.MapModule.GetModule(inModule);
                            Module module2 = gMap.MapModule.GetModule(outModule);

                            if (module2.ContainsOutPort(connectionCopy.outPort) &&
                                module1.ContainsInPort(connectionCopy.inPort))
                            {
                                InPort inPort = module1.GetInPort(connectionCopy.inPort);
                                OutPort outPort = module2.GetOutPort(connectionCopy.outPort);

                                //vytvoøí nový spoj
                                gMap.MapModule.AddConnection(outPort, inPort);

                                //vytvoøí control pointy
                                foreach (Point p in connectionCopy.points) inPort.Path.Add(new ControlPoint(p + (Size)offset));

                                if (connectionCopy.visible)  visibleConnections.Add(new object[] { module1, module2, inPort, outPort });

                                //zruší spoj z pracovního seznamu
                                list.Remove(connectionCopy);
                                found = true;
                                break;
                            }
                        }
                    }

                    catch (Exception e)
                    {
                        MapEditor.ErrorDialog(gMap.MapEditor, e, ExceptionState.Error);
                    }
            }
            while (found);


            foreach (GroupCopy groupCopy in mapCopy.groups)
            {
                try
                {
                    //generuje název modulu, ve kterém jsou obsaženy moduly skupiny
                    string[] moduleList = new string[groupCopy.modules.Length];

                    for (int i=0; i< groupCopy.modules.Length; i++)
                        moduleList[i] = hashtable[groupCopy.modules[i]] as string;

                    string name = gMap.MapModule.FindNonDupliciteName(groupCopy.groupID, true);
                    ModuleGroup module = gMap.MapModule.CreateGroup(name, moduleList);
                    hashtable[groupCopy.groupID] = name;
                    module.Position = groupCopy.position + (Size)offset;
                    module.Orientation = groupCopy.orientation;

                    if (groupCopy.visible)
                    {
                        GModule gModule = gMap.AddModule(module);
                        SelectModule(gModule);
                    }
                }

                catch (Exception e)
                {
                    MapEditor.ErrorDialog(gMap.MapEditor, e, ExceptionState.Error);
                }
            }


            //3) v GUI vytvoøí spoje a vektory
            foreach (object[] o in visibleConnections)
            {
                GInPort  gInPort  = gMap.FindModule(o[0] as Module).FindPort(o[2] as Port) as GInPort;
                GOutPort gOutPort = gMap.FindModule(o[1] as Module).FindPort(o[3] as Port) as GOutPort;

                //vytvoøí GUI spojnici
                GConnection gConnection = new GConnection(gMap, gOutPort, gInPort);

                //pøidà GUI spojnice do pracovního seznamu
                gMap.GConnections.Add(gConnection);

                //aktualizace seznamu selektovaných obejktù
                SelectConnection(gConnection);

                //ale¾ i vektory (PROBIHA BINDING!)
                foreach (ControlPoint cp in (o[2] as InPort).Path)
                {
                    GControlPoint gControlPoint = new GControlPoint(gConnection, cp);
                    gConnection.Add(gControlPoint);
                    SelectControlPoint(gControlPoint);
                }
            }              

            gMap.RefreshAllow = true;
        }


        //vytvoření grupy
        internal void CreateGroup()
        {
            try
            {
                //získá název modulù obalujících moduly skupiny
                string[] names = new string[gModules.Count];
                for (int i = 0; i < gModules.Count; i++)
                {
                    GModule gModule = gModules[i] as GModule;
                    names[i] = gModule.Module.Name;
                }

                //vytvoøí jméno nové grupy
                string name = gMap.MapModule.FindNonDupliciteName(GMap.DEFAULT_GROUP_NAME, false);

                //pøidá grupu do grupy
                gMap.MapModule.CreateGroup(name, names);
            }

            catch (Exception e)
            {
                MapEditor.ErrorDialog(gMap.MapEditor, e, ExceptionState.Error);
            }

            //aktualizace mapy
            gMap.ReconstructMap();
        }


        //odstranìní grupy
        internal void DisposeGroup()
        {
            //pro všechny skupiny modulù
            for (int i = 0; i < gModules.Count; i++)
            {
                try
                {
                    GModule gModule = gModules[i] as GModule;
                    if (gModule.Module.isGroup) gMap.MapModule.DisposeGroup(gModule.Module.Name);
                }

                catch (Exception e)
                {
                    MapEditor.ErrorDialog(gMap.MapEditor, e, ExceptionState.Error);
                }
            }
            gMap.ReconstructMap();
        }



        //Funkce ovìøí, jestli daný prvek je selektován a jestli v seznamu selektovaných prvkù je pouze tento prvek.
        internal bool IsOnlySelected(object obj)
        {
            if (obj is GModule) return gModules.Count == 1 && gConnections.Count == 0 && gControlPoints.Count == 0 && gModules.Contains(obj);            
            else if (obj is GConnection) return gModules.Count == 0 && gConnections.Count == 1 && gControlPoints.Count == 0 && gConnections.Contains(obj);                      
            else if (obj is GControlPoint) return gModules.Count == 0 && gConnections.Count == 0 && gControlPoints.Count == 1 && gControlPoints.Contains(obj);
            return false;
        }


        //Funkce (de)aktivuje tlaèítka podle poètu selektovaných prvkù
        internal void ActivateItems()
        {
            //pokud je v seznamu modulù alespoò jeden modul
            if (gModules.Count > 0)
            {
                //if je vybraný pouze jediný modul a je to skupina
                if (gModules.Count == 1 && (gModules[0] as GModule).Module is ModuleGroup) gMap.MapEditor.ActivateEditItems(true, ModuleItems.ModuleGroup);
                    
                //jinak
                else gMap.MapEditor.ActivateEditItems(true, ModuleItems.OnlyModule);          
            }

            //pokud je v seznamu spojù alespoò jedna spojnice
            else gMap.MapEditor.ActivateEditItems((gConnections.Count > 0 || gControlPoints.Count > 0), ModuleItems.None);              
        }


        //GETTERS

        //Funkve vrátí hodnotu odkazu na seznam vybraných modulů
        internal ArrayList GetModules => gModules;

        //následující metoda vrací hodnotu odkazu na seznam vybraných spojnic
        internal ArrayList GetConnections => gConnections;

        //následující metoda vrací hodnotu odkazu na seznam vybraných vrcholùů
        internal ArrayList GetControlPoints => gControlPoints;           
    }
}
