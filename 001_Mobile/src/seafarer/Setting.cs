/*
 * Small read, upsert and delete helpers for the SysProps table, with rows keyed by Type and an
 * optional Name. Set uses Get to decide whether to insert a row or update it, then saves at once,
 * and Remove deletes the first matching row. An empty Type makes Get return null, Set return false
 * and Remove do nothing.
 */
using Data.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace seafarer
{
    public static class Setting
    {
        /// <summary>
        /// With an empty Name the filter is by Type only and the first row of that Type is
        /// returned.
        /// </summary>
        public static SysProps Get(SqlDbContext db, string Type, string Name)
        {
            SysProps ret = null;
            if (!string.IsNullOrEmpty(Type))
            {
                var lst = from x in db.SysProps
                          where x.Type == Type
                          select x;
                if (!string.IsNullOrEmpty(Name))
                {
                    lst = from x in lst
                          where x.Name == Name
                          select x;
                }
                ret = lst.FirstOrDefault();
            }
            return ret;
        }

        /// <summary>
        /// Returns false instead of throwing when the save fails; ts defaults to the current UTC
        /// time and is used for Version and LastEdit.
        /// </summary>
        public static bool Set(SqlDbContext db, string Type, string Name, string Svalue, long? Nvalue, DateTime? ts = null)
        {
            bool ret = false;
            if (!string.IsNullOrEmpty(Type))
            {
                SysProps d = null;
                try
                {
                    DateTime dt = ts.HasValue ? ts.Value : DateTime.UtcNow;
                    d = Setting.Get(db, Type, Name);
                    // With no Name the row is stored under its Type as Name, so Set(db, "X", null,
                    // ...) stores Name "X", and later lookups without a Name still find it by
                    // Type.
                    string n = string.IsNullOrEmpty(Name) ? Type : Name;
                    if (d == null)
                    {
                        // New rows get a RecordId of 1, and Version is set only on insert.
                        d = new SysProps
                        {
                            RecordId = 1L,
                            Version = dt,
                            LastEdit = dt,
                            Type = Type,
                            Name = n,
                            Nvalue = Nvalue,
                            Svalue = Svalue
                        };
                        db.SysProps.Add(d);
                    }
                    else
                    {
                        // On update Version is left as it is, while LastEdit, Name and both values
                        // are replaced.
                        d.LastEdit = dt;
                        d.Name = n;
                        d.Nvalue = Nvalue;
                        d.Svalue = Svalue;
                    }
                    db.SaveChanges();
                    ret = true;
                }
                catch (Exception)
                {
                    // The row that failed to save is no longer tracked, so later saves don't retry it.
                    if (d != null)
                        db.Entry(d).State = EntityState.Detached;
                }
            }
            return ret;
        }

        /// <summary>
        /// Deletes only the first row that matches, and saves only when one was found.
        /// </summary>
        public static void Remove(SqlDbContext db, string Type, string Name)
        {
            if (!string.IsNullOrEmpty(Type))
            {
                var lst = from x in db.SysProps
                          where x.Type == Type
                          select x;
                if (!string.IsNullOrEmpty(Name))
                {
                    lst = from x in lst
                          where x.Name == Name
                          select x;
                }
                var d = lst.FirstOrDefault();
                if (d != null)
                {
                    db.SysProps.Remove(d);
                    db.SaveChanges();
                }
            }
        }
    }
}
