/*
 * Reads the Pracnet waiting-room view and turns each row into a LinkingWaitingRoomViewDto,
 * optionally filtered to one Medinet doctor. Each column is read as text and converted with a
 * TryParse call or a DBNull check. A missing or unparsable value therefore leaves the field at the
 * default set just before it, instead of throwing, and only a read or query failure escapes to the
 * caller.
 */
namespace Talmevik.LinkingMedinetAdapterBusiness
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using Talmevik.Common.Utils;
    using Talmevik.LinkingMedinetAdapterContracts.BusinessContracts;
    using Talmevik.LinkingMedinetAdapterContracts.Common;
    using Talmevik.LinkingMedinetAdapterContracts.DataContracts;

    /// <summary>
    /// LinkingWaitingRoomBusiness business class
    /// </summary>
    public class LinkingWaitingRoomBusiness : ILinkingWaitingRoomBusiness
    {
        /// <summary>
        /// Gets the Pracnet waiting room views.
        /// </summary>
        /// <param name="medinetDoctorGuid">The medinet doctor GUID.</param>
        /// <returns></returns>
        public IList<ILinkingWaitingRoomView> GetPracnetWaitingRoomViews(Guid? medinetDoctorGuid)
        {
            // Returned even when the view has no rows, so callers get an empty list rather than
            // null.
            List<ILinkingWaitingRoomView> waitingList = new List<ILinkingWaitingRoomView>();
            try
            {
                string query = "Select * from PracnetWaitingRoomViewForMedi";
                // With no doctor GUID, every row of the view is returned.
                if (medinetDoctorGuid.HasValue)
                {
                    // The GUID is appended as text in its default hyphenated form and compared in
                    // SQL against the MedinetDoctorGUID column.
                    query += " WHERE MedinetDoctorGUID='" + medinetDoctorGuid.Value.ToString() + "'";
                }

                using SqlDataReader reader = DatabaseConnectionManagement.PracnetDatabaseHelper.ExecDataReader(query);
                // The using declaration disposes the reader when the try block ends, including
                // when a conversion or read throws part-way through.
                while (reader.Read())
                {
                    IDataRecord dr = reader;
                    LinkingWaitingRoomViewDto waitingRoom = new LinkingWaitingRoomViewDto();

                    // ServiceGuid
                    waitingRoom.ServiceGuid = System.Guid.Empty;
                    // A SQL NULL arrives as DBNull.Value, not null, so this check passes. DBNull's
                    // text is empty, so TryParse fails and ServiceGuid stays Guid.Empty.
                    if (dr["ServiceGUID"] != null)
                    {
                        System.Guid serGuid = System.Guid.Empty;
                        if (System.Guid.TryParse(dr["ServiceGUID"].ToString(), out serGuid))
                        {
                            waitingRoom.ServiceGuid = serGuid;
                        }
                    }

                    // Flag
                    waitingRoom.Flag = null;
                    // Text that is not a whole number, such as "2.5" or empty text from NULL,
                    // fails int.TryParse and leaves Flag null.
                    if (dr["Flag"] != null)
                    {
                        int fg = 0;
                        if (int.TryParse(dr["Flag"].ToString(), out fg))
                        {
                            waitingRoom.Flag = fg;
                        }
                    }

                    // ApptTime
                    waitingRoom.ApptTime = null;
                    if (dr["ApptTime"] != null)
                    {
                        // The initial DateTime.Now is always overwritten by the out argument, so
                        // it never reaches the DTO.
                        System.DateTime apt = DateTime.Now;
                        // Parsing uses the current culture, the same culture ToString used to turn
                        // a DateTime value into text. Because that text has no fractional seconds,
                        // they are dropped.
                        if (System.DateTime.TryParse(dr["ApptTime"].ToString(), out apt))
                        {
                            waitingRoom.ApptTime = apt;
                        }
                    }


                    // ConsultStart
                    waitingRoom.ConsultStart = null;
                    // ConsultStart, ConsultEnd, PrevousConsultDate, DOB and TimeArrived all follow
                    // the ApptTime pattern: null unless the text parses as a date.
                    if (dr["ConsultStart"] != null)
                    {
                        System.DateTime cos = DateTime.Now;
                        if (System.DateTime.TryParse(dr["ConsultStart"].ToString(), out cos))
                        {
                            waitingRoom.ConsultStart = cos;
                        }
                    }

                    // ConsultEnd

                    waitingRoom.ConsultEnd = null;
                    if (dr["ConsultEnd"] != null)
                    {
                        System.DateTime coe = DateTime.Now;
                        if (System.DateTime.TryParse(dr["ConsultEnd"].ToString(), out coe))
                        {
                            waitingRoom.ConsultEnd = coe;
                        }
                    }

                    // OwedTotal
                    waitingRoom.OwedTotal = null;
                    // OwedTotal stays null for NULL or non-numeric text; a stored 0 becomes 0, not
                    // null.
                    if (dr["OwedTotal"] != null)
                    {
                        decimal owet = 0;
                        if (decimal.TryParse(dr["OwedTotal"].ToString(), out owet))
                        {
                            waitingRoom.OwedTotal = owet;
                        }
                    }

                    // PrevousConsultDate
                    waitingRoom.PrevousConsultDate = null;
                    if (dr["PrevousConsultDate"] != null)
                    {
                        System.DateTime pco = DateTime.Now;
                        if (System.DateTime.TryParse(dr["PrevousConsultDate"].ToString(), out pco))
                        {
                            waitingRoom.PrevousConsultDate = pco;
                        }
                    }


                    // Reason
                    waitingRoom.Reason = dr["Reason"] != DBNull.Value ? dr["Reason"].ToString() : null;

                    // Surname
                    waitingRoom.Surname = dr["Surname"] != DBNull.Value ? dr["Surname"].ToString() : null;

                    // Firstname
                    waitingRoom.Firstname = dr["Firstname"] != DBNull.Value ? dr["Firstname"].ToString() : null;

                    // DOB
                    waitingRoom.DOB = null;
                    // DOB keeps its time-of-day part if the column has one; only the text
                    // round-trip described above is applied.
                    if (dr["DOB"] != null)
                    {
                        DateTime dat = DateTime.Now;
                        if (DateTime.TryParse(dr["DOB"].ToString(), out dat))
                        {
                            waitingRoom.DOB = dat;
                        }
                    }

                    // FileNum
                    waitingRoom.FileNum = dr["FileNum"] != DBNull.Value ? dr["FileNum"].ToString() : null;


                    // MinorFileNum
                    waitingRoom.MinorFileNum = dr["MinorFileNum"] != DBNull.Value ? dr["MinorFileNum"].ToString() : null;

                    // Warning
                    waitingRoom.Warning = dr["Warning"] != DBNull.Value ? dr["Warning"].ToString() : null;

                    // InvoiceNum
                    waitingRoom.InvoiceNum = null;
                    // InvoiceNum stays null when the column is NULL or its text is not a whole
                    // number.
                    if (dr["InvoiceNum"] != null)
                    {
                        int nny = 0;
                        if (int.TryParse(dr["InvoiceNum"].ToString(), out nny))
                        {
                            waitingRoom.InvoiceNum = nny;
                        }
                    }

                    // UR_NO
                    waitingRoom.UR_NO = 0;
                    // Unlike most numeric fields, UR_NO, PatientType and SortOrder default to 0
                    // rather than null when the column is NULL or its text is not an integer.
                    if (dr["UR_NO"] != null)
                    {
                        int nno = 0;
                        if (int.TryParse(dr["UR_NO"].ToString(), out nno))
                        {
                            waitingRoom.UR_NO = nno;
                        }
                    }


                    // DoctorName
                    waitingRoom.DoctorName = dr["DoctorName"] != DBNull.Value ? dr["DoctorName"].ToString() : null;

                    // ScheduleName
                    waitingRoom.ScheduleName = dr["ScheduleName"] != DBNull.Value ? dr["ScheduleName"].ToString() : null;

                    // TimeArrived
                    waitingRoom.TimeArrived = null;
                    if (dr["TimeArrived"] != null)
                    {
                        System.DateTime ta = DateTime.Now;
                        if (System.DateTime.TryParse(dr["TimeArrived"].ToString(), out ta))
                        {
                            waitingRoom.TimeArrived = ta;
                        }
                    }

                    // Owed
                    waitingRoom.Owed = null;
                    // Owed is read the same way as OwedTotal, so NULL and non-numeric text both
                    // give null.
                    if (dr["Owed"] != null)
                    {
                        decimal owed = 0;
                        if (decimal.TryParse(dr["Owed"].ToString(), out owed))
                        {
                            waitingRoom.Owed = owed;
                        }
                    }

                    // WRUser
                    waitingRoom.WRUser = dr["WRUser"] != DBNull.Value ? dr["WRUser"].ToString() : null;

                    // ApptTable
                    waitingRoom.ApptTable = dr["ApptTable"] != DBNull.Value ? dr["ApptTable"].ToString() : null;


                    // PatientType
                    waitingRoom.PatientType = 0;
                    if (dr["PatientType"] != null)
                    {
                        int pt = 0;
                        if (int.TryParse(dr["PatientType"].ToString(), out pt))
                        {
                            waitingRoom.PatientType = pt;
                        }
                    }


                    // SortOrder
                    waitingRoom.SortOrder = 0;
                    if (dr["SortOrder"] != null)
                    {
                        int so = 0;
                        if (int.TryParse(dr["SortOrder"].ToString(), out so))
                        {
                            waitingRoom.SortOrder = so;
                        }
                    }

                    // MedicalRemoved
                    waitingRoom.MedicalRemoved = false;
                    // True only when the column's text is exactly "1". NULL or any other text
                    // leaves it false.
                    if (dr["MedicalRemoved"] != null && dr["MedicalRemoved"].ToString() == "1")
                    {
                        waitingRoom.MedicalRemoved = true;
                    }

                    // BusinessName
                    waitingRoom.BusinessName = dr["BusinessName"] != DBNull.Value ? dr["BusinessName"].ToString() : null;

                    // MedinetDoctorGUID
                    waitingRoom.MedinetDoctorGUID = null;
                    // MedinetDoctorGUID is null when the column is NULL, unlike ServiceGuid above,
                    // which falls back to Guid.Empty.
                    if (dr["MedinetDoctorGUID"] != null)
                    {
                        System.Guid mDoctorGuid = System.Guid.Empty;

                        if (System.Guid.TryParse(dr["MedinetDoctorGUID"].ToString(), out mDoctorGuid))
                        {
                            waitingRoom.MedinetDoctorGUID = mDoctorGuid;
                        }
                    }


                    // MedinetPatientGUID follows the doctor GUID: null when the column is NULL or
                    // its text is not a GUID.
                    waitingRoom.MedinetPatientGUID = null;
                    if (dr["MedinetPatientGUID"] != null)
                    {
                        System.Guid  mPatientGuid= System.Guid.Empty;

                        if (System.Guid.TryParse(dr["MedinetPatientGUID"].ToString(), out mPatientGuid))
                        {
                            waitingRoom.MedinetPatientGUID = mPatientGuid;
                        }
                    }


                    // One DTO is added per row, in the order the reader returns them. The query
                    // has no ORDER BY, so SQL does not guarantee that order.
                    waitingList.Add(waitingRoom);
                }

                // Close ends reading here, and the using declaration still disposes the reader
                // afterwards.
                reader.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            
           
           
            return waitingList;
        }
    }
}
