-- Sample data for the start command and the tests: two practices, a professional with free times over the coming days,
-- one with none, a visitor with two pets and one with no phone; the visitors and the first professional have email and SMS notices on. Every password is "secret".
insert into account (email, password, firstname, lastname, phone, name, address1, address2, notifyemail, notifysms) values
    ('clinic@paws.example', upper(encode(sha256('secret'), 'hex')), 'Paws', 'Clinic', '+15550100', 'Paws & Claws Clinic', '12 Elm Street', 'Springfield', null, null),
    ('vet@oak.example', upper(encode(sha256('secret'), 'hex')), 'Oak', 'Vets', '+15550200', 'Oak Tree Vets', '3 Oak & Main Road', 'Shelbyville', null, null),
    ('alex@mail.example', upper(encode(sha256('secret'), 'hex')), 'Alex', 'Morgan', '+15550300', null, '7 Pine Lane', 'Springfield', true, true),
    ('kim@mail.example', upper(encode(sha256('secret'), 'hex')), 'Kim', 'Park', null, null, '9 Birch Way', 'Springfield', true, true);
insert into professional (accountid, firstname, lastname, notifyemail, notifysms, image) values
    (1, 'Dana', 'Reyes', true, true, decode('89504e470d0a1a0a0000000d4948445200000030000000300802000000d8606ed00000003a4944415478daedce410d00000804a0cb69268319cb16ce071b0148f5bc1221212121212121212121212121212121212121212121212121a13b0b18281ee2937ed88b0000000049454e44ae426082', 'hex')),
    (2, 'Sam', 'Lee', null, null, null);
insert into pet (userid, petname, weight, dob, pettypeid, breedid, gender) values
    (3, 'Rex', 24.5, '2019-04-02', 1, 2, 'Male'),
    (3, 'Mia', 4.2, '2021-09-15', 2, 6, 'Female');
insert into availabletime (professionalid, start, finish)
select 1, day + slot.start, day + slot.finish
from generate_series(current_date + 1, current_date + 6, interval '1 day') as day,
     (values (time '09:00', time '10:00'), (time '10:30', time '11:00'), (time '14:00', time '15:30')) as slot(start, finish);
