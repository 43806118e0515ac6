/*
 * Exchanges vehicle and seal records with a handheld through two MySQL tables. Sending inserts the
 * vehicle into SEND_MESSAGE. Reading returns the SEALS_INFO rows for the vehicle's appointment
 * number and station. Cleaning deletes both tables' rows for a lane and station. Every call opens
 * its own connection through Command, using the connection string from App.config, and binds all
 * five vehicle fields as parameters whichever ones the statement uses. Errors are logged and
 * returned as a result rather than thrown; cleaning only logs them.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using LibDll;
using MySqlConnector;

namespace CommonLibrary
{
    /// <summary>
    /// 与安卓手持机交换封条信息：双方在数据库的两张表（schema.sql）中往来
    /// </summary>
    public class SealMessageAndroidBusiness
    {
        static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(SealMessageAndroidBusiness));

        /// <summary>
        /// 发送封条信息：写入车辆信息，供安卓读取
        /// </summary>
        public ReturnInfo GetSendMessageBusiness(VICSConnectionInfo vics)
        {
            ReturnInfo ret = new ReturnInfo();
            try
            {
                Execute("INSERT INTO SEND_MESSAGE (VEH_ID, LEAN_NO, APPOINT_NO, CHASSIS_NO, STATION) VALUES (@VEH_ID, @LEAN_NO, @APPOINT_NO, @CHASSIS_NO, @STATION)", vics);
                ret.IsSuccess = true;
            }
            catch (Exception ex)
            {
                log.Error("发送封条信息失败", ex);
                ret.Message = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// 获取封条信息：安卓写回的本车（预约号、工位）封条，按写入顺序
        /// </summary>
        public List<ReturnInfo<SealsInfoDbDto>> ReturnRecivedMessage(VICSConnectionInfo vics)
        {
            List<ReturnInfo<SealsInfoDbDto>> seals = new List<ReturnInfo<SealsInfoDbDto>>();
            try
            {
                // Command returns a command on an already open connection. The second using closes
                // that connection after the reader is disposed.
                using (MySqlCommand cmd = Command("SELECT * FROM SEALS_INFO WHERE APPOINT_NO = @APPOINT_NO AND STATION = @STATION ORDER BY ID", vics))
                using (cmd.Connection)
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Using "as string" turns a NULL column into null rather than throwing an
                        // exception.
                        SealsInfoDbDto seal = new SealsInfoDbDto()
                        {
                            ID = Convert.ToInt32(reader["ID"]),
                            VEH_ID = reader["VEH_ID"] as string,
                            APPOINT_NO = reader["APPOINT_NO"] as string,
                            LEAN_NO = reader["LEAN_NO"] as string,
                            STATION = reader["STATION"] as string,
                            SEAL_NO = reader["SEAL_NO"] as string,
                            CREATE_TIME = Convert.ToDateTime(reader["CREATE_TIME"]),
                        };
                        // Every row becomes its own successful result. When nothing matches, the
                        // list stays empty.
                        seals.Add(new ReturnInfo<SealsInfoDbDto>() { IsSuccess = true, Data = seal });
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("获取封条信息失败", ex);
                // On failure, any rows already read are discarded and replaced by a single entry
                // that has IsSuccess false and the error text. This lets a caller tell an error
                // apart from having no seals.
                seals = new List<ReturnInfo<SealsInfoDbDto>>() { new ReturnInfo<SealsInfoDbDto>() { Message = ex.Message } };
            }
            return seals;
        }

        /// <summary>
        /// 切机清除记录：删除本车道、本工位在两张表中的记录
        /// </summary>
        public void CleanMobel(VICSConnectionInfo vics)
        {
            try
            {
                // Both DELETE statements run in one command and share the same bound lane and
                // station values.
                Execute("DELETE FROM SEND_MESSAGE WHERE LEAN_NO = @LEAN_NO AND STATION = @STATION; DELETE FROM SEALS_INFO WHERE LEAN_NO = @LEAN_NO AND STATION = @STATION", vics);
            }
            catch (Exception ex)
            {
                log.Error("切机清除记录失败", ex);
            }
        }

        /// <summary>
        /// The connection that Command opened is disposed here together with the command.
        /// </summary>
        static void Execute(string sql, VICSConnectionInfo vics)
        {
            using (MySqlCommand cmd = Command(sql, vics))
            using (cmd.Connection)
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The caller owns the returned open connection and must dispose cmd.Connection.
        /// </summary>
        static MySqlCommand Command(string sql, VICSConnectionInfo vics)
        {
            MySqlConnection conn = new MySqlConnection(ConfigurationManager.AppSettings["SealConnectionString"]);
            conn.Open();
            MySqlCommand cmd = new MySqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("@VEH_ID", vics.VEH_ID);
            cmd.Parameters.AddWithValue("@LEAN_NO", vics.LEAN_NO);
            cmd.Parameters.AddWithValue("@APPOINT_NO", vics.APPOINT_NO);
            cmd.Parameters.AddWithValue("@CHASSIS_NO", vics.CHASSIS_NO);
            cmd.Parameters.AddWithValue("@STATION", vics.STATION);
            return cmd;
        }
    }
}
