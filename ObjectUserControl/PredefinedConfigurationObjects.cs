/*
 * Keeps a registry of configuration objects expected on the device, keyed by name, and tracks
 * which of them have been matched to a device object number. Each PredefinedObject adds itself to
 * the shared Hashtable as it is built, with -1 marking an object not yet found. UpdateObject later
 * fills in the number and lowers the count of unhandled objects.
 */
namespace ObjectUserControl
{
    /// <summary>
    /// PredefinedObject
    /// </summary>
    public class PredefinedObject
    {
        public int     object_number;
        public string  object_name;
        public string  object_page;

        /// <summary>
        /// Registers itself under its name; Hashtable.Add throws ArgumentException if that name is
        /// already present.
        /// </summary>
        public PredefinedObject(int object_number, string object_name, string object_page, ref System.Collections.Hashtable lst)
        {
            this.object_number = object_number;
            this.object_name  = object_name;
            this.object_page  = object_page;
            lst.Add(object_name, this);
        }
    }

    /// <summary>
    /// PredefinedConfigObjects
    /// </summary>
    public class PredefinedConfigurationObjects
    {
        public System.Collections.Hashtable  object_lists = new System.Collections.Hashtable();  // mapping pages and modules

        // Objects
        public PredefinedObject EEPROMStatus;

        // Save the number of objects not found in device  
        int unhandled_objects=0;


        public PredefinedConfigurationObjects()
        {
            EEPROMStatus            = new PredefinedObject(-1, "EEPROMStatus", "SystemStatus", ref object_lists);

            // Every object is created with number -1, so at this point all of them are unhandled;
            // with the single object here the count is 1.
            unhandled_objects       = object_lists.Count;
        }

        public System.Collections.Hashtable ExpectedPages()
        {
            System.Collections.Hashtable HL = new System.Collections.Hashtable();
            // Builds one entry per distinct page. The value is whichever object of that page the
            // table yields first, since Hashtable order is not defined.
            foreach (PredefinedObject o in this.object_lists.Values)
            {
                if (!HL.ContainsKey(o.object_page))
                {
                    HL.Add(o.object_page, o);                    
                }
            }
            return HL;
        }

        public System.Collections.ArrayList UnhandledObjects()
        {
            System.Collections.ArrayList AL = new System.Collections.ArrayList();
            foreach (PredefinedObject o in this.object_lists.Values)
            {
                // The list is rebuilt by scanning, unlike NumberOfUnhandledObjects, which returns
                // the running count.
                if (o.object_number < 0)
                {
                    AL.Add(o);
                }
            }
            return AL;
        }

        public int NumberOfUnhandledObjects()
        {
            return unhandled_objects;
        }

        // Update the Predefined module according the object content
        public int UpdateObject(SV_Object obj)
        {
            if (object_lists.ContainsKey(obj.object_name))
            {
                // The count drops only the first time a name is matched: with one object it goes
                // from 1 to 0, and a second update of the same name leaves it at 0. Names not in
                // the table are ignored.
                if (((PredefinedObject)object_lists[obj.object_name]).object_number < 0)
                    unhandled_objects--;

                ((PredefinedObject)object_lists[obj.object_name]).object_number = obj.object_num;
            }

            return unhandled_objects;
        }
    }

}
