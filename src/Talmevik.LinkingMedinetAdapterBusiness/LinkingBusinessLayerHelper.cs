/*
 * Runs a caller-named stored procedure against the database that is not currently in use, after
 * checking that both database helpers and a non-empty parameter array are present. The business
 * classes call it to push a linked record to the other side.
 */
using System;
using System.Data.SqlClient;

using Talmevik.LinkingMedinetAdapterCore;

namespace Talmevik.LinkingMedinetAdapterBusiness {
    public class LinkingBusinessLayerHelper {

        public static void UpdateLinkingRecordDatabase(bool fromPracnet, string updateStoreName, DatabaseHelper pracnetDatabaseHelper, DatabaseHelper medinetDatabaseHelper, SqlParameter[] paramObjs, SqlParameter newLinkedObjectGuidOut)
        {
            if (pracnetDatabaseHelper == null)
            {
                throw new Exception("Unable to connect Pracnet database.");
            }
            if (medinetDatabaseHelper == null)
            {
                throw new Exception("Unable to connect Medinet database.");
            }
            if (paramObjs == null || paramObjs.Length == 0)
            {
                throw new Exception("Parameters can not be null or empty.");
            }


            // When the source is Pracnet the write goes to the Medinet helper; otherwise it goes
            // to the Pracnet helper.
            if (fromPracnet)
            {
                medinetDatabaseHelper.ExecNonQueryProc(updateStoreName, paramObjs);
            }
            else
            {
                pracnetDatabaseHelper.ExecNonQueryProc(updateStoreName, paramObjs);
            }
        }
    }
}
