-- Tables and the stored procedure of schema vas that the module's SQL names.
create schema if not exists vas;

-- Cached UPVS security tokens, zipped.
create table if not exists vas.ginssts (
    mailbox varchar(254) not null,
    upvs_user varchar(254) not null,
    upvs_service varchar(254) not null,
    upvs_service_url varchar(1000),
    otisk_cert varchar(100),
    valid_from timestamp,
    valid_to timestamp,
    sts_xml bytea,
    primary key (mailbox, upvs_user, upvs_service)
);

-- Certificates and their thumbprints.
create table if not exists vas.wflscer (
    ixs_cer varchar(12) primary key,
    otisk varchar(100)
);

-- UPVS mailboxes of the filing-office units.
create table if not exists vas.ginsmbx (
    mailbox varchar(254) primary key,
    ixs_su varchar(12),
    ixs_cer varchar(12),
    priz_main smallint,
    typ_mbx smallint,
    aktivita smallint
);

-- The filing-office tree: each unit and its superior.
create table if not exists vas.ginspod (
    ixs_su varchar(12) primary key,
    ixs_nad varchar(12),
    aktivita smallint
);

-- The form register: one row a form and version, with the stored-file ids of its files.
create table if not exists vas.wflsfsk (
    ixs_fsk varchar(12) primary key,
    nazev varchar(254),
    eform_id varchar(254),
    eformversion varchar(100),
    typ_zarazeni smallint,
    ixb_xslt_default varchar(12),
    ixb_xslt_ro varchar(12),
    ixb_xml_edoc varchar(12),
    ixb_xsl_fo varchar(12),
    ixb_xslt_html varchar(12),
    ixb_xml_nat varchar(12),
    ixb_xsd_nat varchar(12),
    ixb_xml_dct varchar(12),
    ixb_xml_mtd varchar(12),
    ixb_html_form varchar(12),
    ixb_xslt_txt_sgn varchar(12),
    ixb_xsd_edoc varchar(12),
    ixb_xml_def varchar(12),
    ixb_posp varchar(12)
);

create sequence if not exists vas.wflsfsk_seq;

-- Finds or creates the register row of a form and version and returns its key.
create or replace function vas.spg_get_fsk_01(
    a_log_por_cislo integer, a_com_mode smallint, a_ixs_fsk text, a_nazev_fsk text,
    a_eform_id text, a_eformversion text, a_typ_zarazeni smallint,
    out v_err_code integer, out v_sql_err integer, out v_isam_err integer,
    out v_err_txt text, out o_lok_err text, out v_ixs_fsk text)
language plpgsql as $$
begin
    select ixs_fsk into v_ixs_fsk from vas.wflsfsk
     where eform_id = a_eform_id and eformversion = a_eformversion
     order by ixs_fsk limit 1;
    if v_ixs_fsk is null then
        v_ixs_fsk := coalesce(nullif(a_ixs_fsk, ''), 'FSK' || lpad(nextval('vas.wflsfsk_seq')::text, 9, '0'));
        insert into vas.wflsfsk (ixs_fsk, nazev, eform_id, eformversion, typ_zarazeni)
        values (v_ixs_fsk, a_nazev_fsk, a_eform_id, a_eformversion, a_typ_zarazeni);
    end if;
    v_err_code := 0;
    v_sql_err := 0;
    v_isam_err := 0;
    v_err_txt := '';
    o_lok_err := '';
end;
$$;
